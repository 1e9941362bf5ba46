namespace AlreBex
{
    /// <summary>
    /// Values shared by the service and its clients. The port can be changed with ALREBEX_PORT.
    /// </summary>
    public static class SHARED_CONSTANTS
    {
        public const int DEFAULT_INTERPROCESS_SOCKET_PORT = 5317;

        public static int INTERPROCESS_SOCKET_PORT =>
            int.TryParse(Environment.GetEnvironmentVariable("ALREBEX_PORT"), out var port) ? port : DEFAULT_INTERPROCESS_SOCKET_PORT;

        public static string INTERPROCESS_COMMAND_ADDRESS => $"http://127.0.0.1:{INTERPROCESS_SOCKET_PORT}";
    }
}
