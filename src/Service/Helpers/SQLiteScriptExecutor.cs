/*
 * Runs SQL scripts one statement at a time through the raw SQLite handle and gathers the rows of
 * each statement that returns columns into a DataTable. RunSqlWithTransform opens a connection for
 * one script and keeps only the first of those tables, which SqlResult reads by column name. The
 * rest are helpers for request parameters, escaped wildcards and an initial ORDER BY clause.
 */
using System.Data;
using System.Globalization;
using SQLite;
using SQLitePCL;
using AlreBex.Service.Communications;

namespace AlreBex.Service.Helpers
{
    public static class SQLiteScriptExecutor
    {
        /// <summary>
        /// The rows of a query: those of its first statement that returns rows.
        /// </summary>
        public sealed class SqlResult : IDisposable
        {
            public DataTable? DataTable { get; init; }

            /// <summary>
            /// The column's value in the first row, converted; default when there is none.
            /// </summary>
            public T? GetResultValueAs<T>(string columnName)
            {
                // No table, no rows or an unknown column all give the default.
                if (DataTable == null || DataTable.Rows.Count == 0 || !DataTable.Columns.Contains(columnName))
                {
                    return default;
                }

                var value = DataTable.Rows[0][columnName];
                if (value is DBNull or null)
                {
                    return default;
                }

                // Nullable types convert to their underlying type: an INTEGER cell read as long 42
                // gives 42 for int or int?. A value that cannot convert throws.
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }

            public void Dispose() => DataTable?.Dispose();
        }

        public static SqlResult RunSqlWithTransform(DataLayer dataLayer, string sql, IReadOnlyDictionary<string, string>? parameters = null)
        {
            using var connection = dataLayer.OpenConnection();
            // The connection is disposed on return, after the rows are already in memory; only the
            // first row-giving table is kept.
            return new SqlResult { DataTable = RunScript(connection, sql, parameters).FirstOrDefault() };
        }

        /// <summary>
        /// Runs each statement of the script and returns the rows of those that give rows. Named
        /// parameters (@Name) take their values from the parameters given.
        /// </summary>
        public static List<DataTable> RunScript(SQLiteConnection connection, string script, IReadOnlyDictionary<string, string>? parameters = null)
        {
            var tables = new List<DataTable>();
            var rest = script;
            // The loop ends when only whitespace is left.
            while (!string.IsNullOrWhiteSpace(rest))
            {
                // Only the first statement is compiled; tail receives the text after it.
                if (raw.sqlite3_prepare_v2(connection.Handle, rest, out sqlite3_stmt statement, out string tail) != raw.SQLITE_OK)
                {
                    throw SQLiteException.New(SQLite3.Result.Error, raw.sqlite3_errmsg(connection.Handle).utf8_to_string());
                }
                // The rest is advanced before anything else, so skipping a statement moves on.
                rest = tail;

                using (statement)
                {
                    // Text with no statement in it, a lone comment for instance, prepares no
                    // statement and is skipped.
                    if (statement.IsInvalid)
                    {
                        continue;
                    }

                    // Indexes start at 1, and names include their prefix, so keys must be written
                    // as "@Name"; a parameter with no key stays NULL, and every value is bound as
                    // text.
                    for (var i = 1; parameters != null && i <= raw.sqlite3_bind_parameter_count(statement); i++)
                    {
                        if (parameters.TryGetValue(raw.sqlite3_bind_parameter_name(statement, i).utf8_to_string(), out var value))
                        {
                            raw.sqlite3_bind_text(statement, i, value);
                        }
                    }

                    // Zero for statements that give no rows, such as INSERT or CREATE.
                    var columnCount = raw.sqlite3_column_count(statement);
                    var table = new DataTable();
                    for (var i = 0; i < columnCount; i++)
                    {
                        // For example, a second "Id" at index 3 becomes "Id3".
                        var name = raw.sqlite3_column_name(statement, i).utf8_to_string();
                        // Repeated names get a suffix, as a DataTable wants them unique.
                        table.Columns.Add(table.Columns.Contains(name) ? $"{name}{i}" : name, typeof(object));
                    }

                    int result;
                    // Each step gives one row until the statement finishes.
                    while ((result = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
                    {
                        var row = table.NewRow();
                        for (var i = 0; i < columnCount; i++)
                        {
                            // The type follows each cell's storage class, not the column's
                            // declared type, so one column can hold a long in one row and a string
                            // in another; NULL becomes DBNull.
                            row[i] = raw.sqlite3_column_type(statement, i) switch
                            {
                                raw.SQLITE_INTEGER => raw.sqlite3_column_int64(statement, i),
                                raw.SQLITE_FLOAT => raw.sqlite3_column_double(statement, i),
                                raw.SQLITE_TEXT => raw.sqlite3_column_text(statement, i).utf8_to_string(),
                                raw.SQLITE_BLOB => raw.sqlite3_column_blob(statement, i).ToArray(),
                                _ => DBNull.Value,
                            };
                        }
                        table.Rows.Add(row);
                    }

                    // Any end other than DONE throws with SQLite's message; the using still
                    // disposes the statement.
                    if (result != raw.SQLITE_DONE)
                    {
                        throw SQLiteException.New((SQLite3.Result)result, raw.sqlite3_errmsg(connection.Handle).utf8_to_string());
                    }

                    // A statement with columns but no rows still adds an empty table.
                    if (columnCount > 0)
                    {
                        tables.Add(table);
                    }
                }
            }
            return tables;
        }

        public static string? GetDictationDataListStringFromCommandParameter(GetDictationDataListRequest request, string key)
            => request.Parameters.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// Turns the escaped wildcards \% and \_ back into % and _.
        /// </summary>
        public static string UnescapeSqliteWildcards(string value)
            => value.Replace(@"\%", "%").Replace(@"\_", "_");

        /// <summary>
        /// The view criteria name the order key that the order clause sorts on; no criteria, no
        /// order. The where clause adds no condition.
        /// </summary>
        public static (string orderClause, string whereClause) CreateOrderAndWhereClausesForInitialQuery(DataLayer dataLayer, string viewCriteria, string orderValue)
        {
            // Blank criteria give two empty clauses.
            if (string.IsNullOrWhiteSpace(viewCriteria))
            {
                return (string.Empty, string.Empty);
            }

            var lines = new List<string> { $"ORDER BY {orderValue}" };
            // Single quotes in the criteria are doubled before they go into the line, as an SQL
            // string literal needs: a'b becomes a''b.
            FileHelper.ReplaceLiquidPlaceholders(lines, new Dictionary<string, string> { ["order"] = viewCriteria.Replace("'", "''") });
            // Only the first line is returned as the order clause.
            return (lines[0], string.Empty);
        }
    }
}
