using SQLite;
using AlreBex.Service.Helpers;

namespace AlreBex.Service
{
    /// <summary>
    /// The application database, seen table by table.
    /// </summary>
    public class DataLayer
    {
        private readonly string databaseFilePath;
        private readonly string password;

        public DataLayer(string databaseFilePath, string password)
        {
            this.databaseFilePath = databaseFilePath;
            this.password = password;
        }

        public static DataLayer GetDataLayerMsSql() => new(CONFIGURATIONS.APP_DATABASE_FILEPATH, CONFIGURATIONS.APP_DATABASE_ENCRYPTION_PASSWORD);

        // The server logs live in the application database.
        public static DataLayer GetDataLayerForGenericServerLogsMsSql() => GetDataLayerMsSql();

        public SQLiteConnection OpenConnection() => DbFileHelper.Open(databaseFilePath, password);

        public TableLayer Table(string tableName) => new(this, tableName);

        public class TableLayer(DataLayer dataLayer, string tableName)
        {
            public Task DeleteAsync() => Task.Run(() =>
            {
                using var connection = dataLayer.OpenConnection();
                connection.Execute($"DELETE FROM [{tableName}]");
            });

            /// <summary>
            /// Fills the table with the rows of the query, column by column in order: as many of
            /// the table's first columns as the query has.
            /// </summary>
            public Task SelectAsync(string sql) => Task.Run(() =>
            {
                using var connection = dataLayer.OpenConnection();
                var statement = SQLite3.Prepare2(connection.Handle, sql);
                var columnCount = SQLite3.ColumnCount(statement);
                SQLite3.Finalize(statement);
                var columns = connection.QueryScalars<string>("SELECT name FROM pragma_table_info(?)", tableName).Take(columnCount);
                SQLiteScriptExecutor.RunScript(connection, $"INSERT INTO [{tableName}] ({string.Join(", ", columns.Select(c => $"[{c}]"))}) {sql}");
            });
        }
    }
}
