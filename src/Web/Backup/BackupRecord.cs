namespace AlreBex.Web.Backup
{
    /// <summary>
    /// A backup file of the backup folder.
    /// </summary>
    public record BackupRecord(string FileName, DateTime CreatedUtc);
}
