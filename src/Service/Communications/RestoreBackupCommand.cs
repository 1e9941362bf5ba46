/*
 * Restore request that passes a password and a backup directory up to FromClientBackupCommand,
 * always with both flags true; RestoreBackupCommandHandler handles it through that base type.
 */
using AlreBex.Service.Helpers;

namespace AlreBex.Service.Communications
{
    public record RestoreBackupCommand
    : FromClientBackupCommand
    {
        public RestoreBackupCommand(string password = CONFIGURATIONS.DEFAULT_APP_DATABASE_ENCRYPTION_PASSWORD)
       : this(password, CONFIGURATIONS.BACKUP_DIRECTORY) { }
        [System.Text.Json.Serialization.JsonConstructor]
        public RestoreBackupCommand(string password, string backupDirectory)
       : base(password, backupDirectory, true, true) { }
    }
}
