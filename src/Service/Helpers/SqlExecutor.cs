using SQLite;

namespace AlreBex.Service.Helpers
{
    /// <summary>
    /// Runs SQL on a database opened with a password: the application database unless another
    /// file is named.
    /// </summary>
    public class SqlExecutor
    {
        private readonly string password;
        private readonly SQLiteConnection connection;

        public SqlExecutor(string password, string? databaseFilePath = null)
        {
            this.password = password;
            connection = DbFileHelper.Open(databaseFilePath ?? CONFIGURATIONS.APP_DATABASE_FILEPATH, password);
        }

        /// <summary>
        /// Runs every statement of the script, in order.
        /// </summary>
        public Task ExecuteSqlAsync(string script)
            => Task.Run(() => SQLiteScriptExecutor.RunScript(connection, script));

        public List<T> ExecuteAndGetResults<T>(string sql) where T : new()
            => connection.Query<T>(sql);

        /// <summary>
        /// The data manager writes to the database attached last on this connection (the main one
        /// when none is attached), or to the file named, opened with the same password.
        /// </summary>
        public Task<Dal> GetDataManagerAsync(string? databaseFilePath = null)
        {
            if (databaseFilePath != null)
            {
                return Task.FromResult(new Dal(DbFileHelper.Open(databaseFilePath, password)));
            }

            var attached = connection.QueryScalars<string>("SELECT name FROM pragma_database_list WHERE seq > 1 ORDER BY seq DESC").FirstOrDefault();
            return Task.FromResult(new Dal(connection, attached ?? "main"));
        }
    }

    public partial class Dal
    {
        protected const string KEY_CONSTRAINT_NAME = "Id";

        private readonly SQLiteConnection connection;
        private readonly string schema;

        public Dal(SQLiteConnection connection, string schema = "main")
        {
            this.connection = connection;
            this.schema = schema;
        }

        /// <summary>
        /// Inserts the rows (objects or column dictionaries) into the table; a table missing from
        /// an attached database is first created with the columns of the main one.
        /// </summary>
        public Task InsertIntoAsync<TModelType>(string tableName, IEnumerable<TModelType> items) => Task.Run(() =>
        {
            if (schema != "main")
            {
                connection.Execute($"CREATE TABLE IF NOT EXISTS [{schema}].[{tableName}] AS SELECT * FROM main.[{tableName}] WHERE 0");
            }

            foreach (var item in items)
            {
                var values = item as IDictionary<string, object?> ?? ToDictionary(item);
                var sql = $"INSERT INTO [{schema}].[{tableName}] ({string.Join(", ", values.Keys.Select(k => $"[{k}]"))}) VALUES ({string.Join(", ", values.Keys.Select(_ => "?"))})";
                connection.Execute(sql, values.Values.ToArray());
            }
        });

        public Task SetSchemaFromCommandsAsync(IEnumerable<string> commands) => Task.Run(() =>
        {
            foreach (var command in commands)
            {
                SQLiteScriptExecutor.RunScript(connection, command);
            }
        });
    }
}
