namespace AlreBex.Service.Handlers
{
    public interface IAlreBexCommandHandler<T> where T : IAlreBexCommand
    {
        Task HandleAsync(T command);
    }

    public interface IAlreBexCommandHandler<T, R> where T : IAlreBexCommand
    {
        Task<R> HandleAsync(T command);
    }

    /// <summary>
    /// Base of the handlers fed with a token: the dispatcher sets InputCommandToken before
    /// HandleAsync, and a handler may be called again without one.
    /// </summary>
    public abstract class CommandHandler<T> : IAlreBexCommandHandler<T> where T : class, IAlreBexCommand
    {
        // Whether work rows keep their orphan, removed and moved variations (set with ALREBEX_3VARIATIONS=1).
        protected bool is3variations = Environment.GetEnvironmentVariable("ALREBEX_3VARIATIONS") == "1";

        public T? InputCommandToken { get; set; }

        public Task<T?> GetInputCommandTokenAsync() => Task.FromResult(InputCommandToken);

        public abstract Task HandleAsync(T? inputCommand);
    }
}
