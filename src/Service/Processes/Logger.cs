/*
 * Reports an error in two places: a console line first, then one row in the Errorlog table, over a
 * connection opened just for that write. All three public overloads end in Write and differ only
 * in the verbosity label and whether an exception is attached. A failure to open or write the
 * database is caught and printed rather than passed back to the caller.
 */
using AlreBex.Service;

namespace AlreBex.Processes;

/// <summary>
/// Writes errors to the console and to the Errorlog table that the server logs read.
/// </summary>
public static class Logger
{
    public static void CaptureException(string message) => Write("Error", message, null);

    public static void CaptureException(Exception exception) => Write("Error", exception.Message, exception);

    public static void CaptureException(Exception exception, string verbosity, string message) => Write(verbosity, message, exception);

    private static void Write(string verbosity, string message, Exception? exception)
    {
        Console.WriteLine($"[{verbosity}] {message} {exception?.Message}");
        try
        {
            using var connection = DataLayer.GetDataLayerMsSql().OpenConnection();
            // Values fill the placeholders in order. The message goes into both Comment and Error,
            // and without an exception the Exception and StackTrace columns get empty strings.
            connection.Execute(
                "INSERT INTO Errorlog (DateTime, CodeApp, CodeVersion, Verbosity, Comment, [User], Error, Exception, StackTrace, Pid, ThreadId) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"), "AlreBex.Service", typeof(Logger).Assembly.GetName().Version?.ToString(),
                verbosity, message, Environment.UserName, message, exception?.Message ?? string.Empty, exception?.StackTrace ?? string.Empty,
                Environment.ProcessId.ToString(), Environment.CurrentManagedThreadId.ToString());
        }
        catch (Exception ex)
        {
            Console.WriteLine("Could not write the log: " + ex.Message);
        }
    }
}
