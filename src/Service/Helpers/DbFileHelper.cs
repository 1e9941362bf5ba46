using SQLite;

namespace AlreBex.Service.Helpers
{
    public static class DbFileHelper
    {
        private static readonly Lazy<bool> sqliteInitialised = new(() =>
        {
            // The SQLite3 Multiple Ciphers provider must be in place before the first connection,
            // otherwise keys are ignored.
            SQLitePCL.Batteries_V2.Init();
            SQLitePCL.raw.FreezeProvider();
            return true;
        });

        /// <summary>
        /// Opens a database file; an empty password opens it with the application's password.
        /// </summary>
        public static SQLiteConnection Open(string databaseFilePath, string? password)
        {
            _ = sqliteInitialised.Value;
            var key = string.IsNullOrEmpty(password) ? CONFIGURATIONS.APP_DATABASE_ENCRYPTION_PASSWORD : password;
            return new SQLiteConnection(new SQLiteConnectionString(databaseFilePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, false, key: key));
        }

        /// <summary>
        /// Creates a new empty database file, replacing any file of that name.
        /// </summary>
        public static void CreateAlreBexDatabaseFile(string databaseFilePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(databaseFilePath)!);
            if (File.Exists(databaseFilePath))
            {
                File.Delete(databaseFilePath);
            }
            File.Create(databaseFilePath).Dispose();
        }

        /// <summary>
        /// A new backup file in the folder, named after the time of the backup.
        /// </summary>
        public static string GetNewBackupFilePath(string backupDirectory)
        {
            Directory.CreateDirectory(backupDirectory);
            return Path.Combine(backupDirectory, $"alrebex_backup_{DateTime.Now:yyyyMMdd_HHmmss_fff}.db3");
        }

        /// <summary>
        /// The newest backup file of the folder.
        /// </summary>
        public static string GetLatestBackupFilePath(string backupDirectory)
        {
            return (Directory.Exists(backupDirectory) ? Directory.GetFiles(backupDirectory, "alrebex_backup_*.db3").Max() : null)
                ?? throw new FileNotFoundException($"No backup in {backupDirectory}");
        }

        /// <summary>
        /// At the first start, creates the application database and loads the shipped schema.
        /// </summary>
        public static async Task PrepareAppDatabaseAsync()
        {
            if (File.Exists(CONFIGURATIONS.APP_DATABASE_FILEPATH))
            {
                return;
            }

            CreateAlreBexDatabaseFile(CONFIGURATIONS.APP_DATABASE_FILEPATH);
            var dataManager = await new SqlExecutor(CONFIGURATIONS.APP_DATABASE_ENCRYPTION_PASSWORD).GetDataManagerAsync();
            var commands = await ScriptAndBatchLoader.LoadCommandsFromUrlsAsync(new[] { Path.Combine(CONFIGURATIONS.SYSTABLES_PATH, CONFIGURATIONS.MS_SQLSERVER_DATALAYER_SCHEMA_FILENAME) });
            await dataManager.SetSchemaFromCommandsAsync(commands);
        }
    }

    public static class ScriptAndBatchLoader
    {
        /// <summary>
        /// One script per file.
        /// </summary>
        public static async Task<string[]> LoadCommandsFromUrlsAsync(IEnumerable<string> urls)
        {
            var commands = new List<string>();
            foreach (var url in urls)
            {
                commands.Add(await File.ReadAllTextAsync(url));
            }
            return commands.ToArray();
        }
    }

    public static class Table
    {
        public const string USERS = "Users";
        public const string USERS_PASSWORDS = "UsersPasswords";
    }

    // Rows of the tables a backup carries.
    public class User
    {
        public string Logon { get; set; } = string.Empty;
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public int IsMtUser { get; set; }
    }

    public class UserRight
    {
        public long Id { get; set; }
        public string Logon { get; set; } = string.Empty;
        public string Right { get; set; } = string.Empty;
    }

    public class Site
    {
        public long Id { get; set; }
        public string Title { get; set; } = string.Empty;
    }
}
