/*
 * Step names for ProcessProtector and related code, grouped by area. Each constant equals its own
 * identifier through nameof, so UpdateDatabase is the text UpdateDatabase, which
 * WorkstackRefreshCommandHandler uses as its semaphore name.
 */
namespace AlreBex.Service.Processes;

public static class ProcessSteps
{
    public static class CommandHandlingSteps
    {
        /// <summary>
        /// Renaming a constant also changes its text, and with it the semaphore name it selects.
        /// </summary>
        public const string ReceiveUpdateSigna = nameof(ReceiveUpdateSigna);
        public const string ReceiveUpdateSite = nameof(ReceiveUpdateSite);
        public const string ReceiveUpdateUser = nameof(ReceiveUpdateUser);
        public const string UpdateDatabase = nameof(UpdateDatabase);
        public const string UpdateDatabaseSemVar = nameof(UpdateDatabaseSemVar);
    }

    public static class ServiceSteps
    {
        public const string LoadSigna = nameof(LoadSigna);
        public const string LoadSite = nameof(LoadSite);
        public const string LoadUser = nameof(LoadUser);
    }

    public static class NamedPipeSteps
    {
        public const string CommandPipe = nameof(CommandPipe);
        public const string ServerPipe = nameof(ServerPipe);
        public const string ClientPipe = nameof(ClientPipe);
    }
}
