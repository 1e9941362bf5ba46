namespace AlreBex
{
    /// <summary>
    /// A command sent to the service: its handler is found from the command's type.
    /// </summary>
    public interface IAlreBexCommand
    {
        string CommandId { get; }
    }
}
