/*
 * Carries a backup request made of a password, a target directory and two flags; the shorter
 * constructors fill in configured defaults and always set both flags to true.
 */
using AlreBex.Service.Helpers;

namespace AlreBex.Service.Communications
{
    public record BackupDatabaseCommand(string Password, string BackupDirectory, bool CreateDatabasePasswordBackup, bool CreatePasswordBackup) : FileConnectorCommand
    {
        public BackupDatabaseCommand(string password = CONFIGURATIONS.DEFAULT_APP_DATABASE_ENCRYPTION_PASSWORD)
            : this(password, CONFIGURATIONS.BACKUP_DIRECTORY) { }
        [System.Text.Json.Serialization.JsonConstructor]
        public BackupDatabaseCommand(string password, string backupDirectory)
            : this(password, backupDirectory, true, true) { }
    }
}
