/*
 * View model for the backup page. BackupFolder starts at the configured backup directory, and
 * PerformBackup posts a BackupDatabaseCommand with the application password and that folder.
 */
using AlreBex.Service.Communications;
using AlreBex.Web.Services.Client;
using AlreBex.Web.Services.Navigation;

namespace AlreBex.Web.Backup
{
    public class BackupViewModel : ViewModelBase
    {
        #region Model fields and properties
        public string? BackupFolder { get; set; } = CONFIGURATIONS.BACKUP_DIRECTORY;
        public string? BackupFullPath { get; set; }

        #endregion

        public BackupViewModel(NavigationManager navigationManager, ApiClient apiClient) : base(navigationManager, apiClient)
        {
            // Started without awaiting. LoadRecordsAsync completes synchronously with an empty
            // record list.
            _ = LoadRecordsAsync();
        }

        public override Task LoadRecordsAsync()
        {
            SetRecords(new List<BackupRecord>());
            return Task.CompletedTask;
        }

        #region Commands

        public async Task PerformBackup()
        {
            // The object initializer runs after the default constructor, so the command keeps both
            // backup flags true. A null BackupFolder falls back to the configured directory.
            await apiClient.PostAsync(new BackupDatabaseCommand
            {
                Password = CONFIGURATIONS.APP_DATABASE_ENCRYPTION_PASSWORD,
                BackupDirectory = BackupFolder ?? CONFIGURATIONS.BACKUP_DIRECTORY
            });

            await Task.Delay(10);

        }

        #endregion
    }

}
