namespace AlreBex
{
    /// <summary>
    /// Where the service keeps its files, and the database passwords. ALREBEX_DATA names the data
    /// folder and ALREBEX_DB_PASSWORD the application database's password.
    /// </summary>
    public static class CONFIGURATIONS
    {
        public const string DEFAULT_APP_DATABASE_ENCRYPTION_PASSWORD = "AlreBex-Base-2026";

        public static string APP_DATABASE_ENCRYPTION_PASSWORD =>
            Environment.GetEnvironmentVariable("ALREBEX_DB_PASSWORD") ?? DEFAULT_APP_DATABASE_ENCRYPTION_PASSWORD;

        public static string DATA_PATH =>
            Path.GetFullPath(Environment.GetEnvironmentVariable("ALREBEX_DATA") ?? "alrebex-data");

        public static string APP_DATABASE_FILEPATH => Path.Combine(DATA_PATH, "alrebex.db3");

        public static string BACKUP_DIRECTORY => Path.Combine(DATA_PATH, "Backups");

        public static string SYSTABLES_PATH => Path.Combine(AppContext.BaseDirectory, "Schema");

        public const string MS_SQLSERVER_DATALAYER_SCHEMA_FILENAME = "alrebex_schema.sql";

        public static string BINARIES_PATH => Path.Combine(AppContext.BaseDirectory, "Binaries");
    }
}
