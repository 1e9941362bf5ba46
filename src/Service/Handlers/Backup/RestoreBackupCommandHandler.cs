/*
 * Rebuilds the live application database from the newest backup in the command's directory. It
 * reads Users, UserRights and Sites from that backup, builds a new database file beside the live
 * one and applies the schema script to it. It then inserts the rows and only after that swaps the
 * new file in place of the live one. Any failure before the swap leaves the live file untouched,
 * and the error is logged and rethrown.
 */
using SQLite;
using AlreBex.Service.Communications;
using AlreBex.Service.Helpers;
using AlreBex.Service.Processes;

namespace AlreBex.Service.Handlers.Backup
{
    public class RestoreBackupCommandHandler : IAlreBexCommandHandler<FromClientBackupCommand>
    {
        private static class Query
        {
            public static string Users => /*sql*/@"
SELECT * 
FROM Users";

            public static string UserRights => /*sql*/@"
SELECT * 
FROM UserRights";

            public static string Sites => /*sql*/@"
SELECT * 
FROM Sites";

            /// <summary>
            /// With CreatePasswordBackup false this returns the plain Users query. Otherwise it
            /// first copies UsersPasswords into __password_backup and returns a join that adds each
            /// user's NTPasswordAnsi, which is null when no password row matches.
            /// </summary>
            public static async Task<string> PasswordBackupUsers(SqlExecutor sqlExecutor, bool createPasswordBackup)
            {
                if (createPasswordBackup == false)
                {
                    return Query.Users;
                }

                await sqlExecutor.ExecuteSqlAsync(/*sql*/@"SELECT * INTO __password_backup FROM UsersPasswords");

                return @"
SELECT 
    U.*, 
    P.NTPasswordAnsi
FROM Users U
LEFT JOIN UsersPasswords P
    ON U.Logon = P.Logon
";
            }
        }

        public async Task HandleAsync(FromClientBackupCommand command)
        {
            Console.WriteLine("Starting backup restoration...");

            var backupDirectory = command.BackupDirectory;
            var dbPath = CONFIGURATIONS.APP_DATABASE_FILEPATH; // your live DB
            // The staging path is the live path plus .restore, so app.db becomes app.db.restore;
            // the new file sits beside the live one until the move.
            var backupDbPath = dbPath + ".restore";
            // The executor reads from the file that GetLatestBackupFilePath picks, not from the
            // live database.
            var sqlExecutor = new SqlExecutor(command.Password, DbFileHelper.GetLatestBackupFilePath(backupDirectory));

            try
            {
                var usersQuery = await Query.PasswordBackupUsers(sqlExecutor, command.CreatePasswordBackup);

                // 1) read raw backup values
                var users = sqlExecutor.ExecuteAndGetResults<User>(usersQuery);
                var rights = sqlExecutor.ExecuteAndGetResults<UserRight>(Query.UserRights);
                var sites = sqlExecutor.ExecuteAndGetResults<Site>(Query.Sites);

                // 2) create fresh database file
                DbFileHelper.CreateAlreBexDatabaseFile(backupDbPath);

                // 3) same as create-empty: load datalayer + set schema
                var dataManager = await sqlExecutor.GetDataManagerAsync(backupDbPath);
                string dataSchema = Path.Combine(CONFIGURATIONS.SYSTABLES_PATH, CONFIGURATIONS.MS_SQLSERVER_DATALAYER_SCHEMA_FILENAME);

                // The schema file is loaded as a one-item list of script sources, and the
                // resulting commands are applied to the staging file before any insert.
                string[] commands = await ScriptAndBatchLoader.LoadCommandsFromUrlsAsync(new[] { dataSchema });
                await dataManager.SetSchemaFromCommandsAsync(commands);

                // 4) insert backup rows now that tables exist
                await dataManager.InsertIntoAsync("Users", users);
                await dataManager.InsertIntoAsync("UserRights", rights);
                await dataManager.InsertIntoAsync("Sites", sites);

                // 5) ONLY NOW restore the original live DB file path
                if (File.Exists(backupDbPath))
                {
                    // The live file is deleted before the move, so between the two calls no file
                    // exists at the live path.
                    if (File.Exists(dbPath))
                    {
                        File.Delete(dbPath);
                    }

                    File.Move(backupDbPath, dbPath);
                }

                Console.WriteLine($"Backup restored and live database replaced at {dbPath}");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error restoring backup: " + ex.Message);
                Console.WriteLine(ex.StackTrace);
                throw;
            }
        }
    }
}
