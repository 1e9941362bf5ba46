/*
 * Backup command that only passes a directory to FromServerBackupCommand.
 */
namespace AlreBex.Service.Communications
{
    public record BackupFolderCommand
 : FromServerBackupCommand
    {
        public BackupFolderCommand(string Directory) : base(Directory)
        {
        }
    }
}
