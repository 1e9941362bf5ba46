namespace AlreBex.Service.Communications
{
    /// <summary>
    /// A command about a folder of the file connector.
    /// </summary>
    public record FileConnectorCommand(string Directory = "") : Command;

    public record FromServerBackupCommand(string Directory) : FileConnectorCommand(Directory);

    public record FromClientBackupCommand(string Password, string BackupDirectory, bool CreateDatabasePasswordBackup, bool CreatePasswordBackup) : FileConnectorCommand;
}
