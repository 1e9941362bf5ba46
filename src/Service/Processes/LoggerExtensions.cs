namespace AlreBex.Service;

public static class LoggerExtensions
{
    /// <summary>
    /// Shows the message and keeps it in the error log.
    /// </summary>
    public static Task LogUiAsync(this string message)
        => Task.Run(() => AlreBex.Processes.Logger.CaptureException(message));
}
