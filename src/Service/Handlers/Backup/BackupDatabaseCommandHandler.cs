using System.Diagnostics;
using AlreBex.Service.Communications;
using AlreBex.Service.Helpers;
using AlreBex.Service.Processes;

namespace AlreBex.Service.Handlers.Backup
{
    public class BackupDatabaseCommandHandler : IAlreBexCommandHandler<BackupDatabaseCommand>
    {
        private static class Query
        {
            public static string Users
                => "SELECT * FROM Users";

            public static string UserRights
                => "SELECT * FROM UserRights";

            public static string Sites
                => "SELECT * FROM Sites";

            /// <summary>
            /// Returns the plain Users query when no password backup is asked for. Otherwise it
            /// runs the copy statement first, so the copy exists before the joined query is read.
            /// </summary>
            public static async Task<string> PasswordBackupUsers(SqlExecutor sqlExecutor, bool createPasswordBackup)
            {
                if (createPasswordBackup == false)
                {
                    return Query.Users;
                }

                await sqlExecutor.ExecuteSqlAsync(@$"
SELECT *
INTO __password_backup
FROM {Table.USERS_PASSWORDS}");

                // The LEFT JOIN keeps users that have no password row; their password columns come
                // back null.
                return @$"
SELECT U.*, P.Logon AS PasswordHolderLogon, P.NTPasswordAnsi
FROM {Table.USERS} U
LEFT JOIN {Table.USERS_PASSWORDS} P
ON U.Logon = P.Logon";
            }
        }

        public async Task HandleAsync(BackupDatabaseCommand command)
        {
            Console.WriteLine("Starting backup...");

            // GetNewBackupFilePath gives the file that the ATTACH statement opens. Single quotes
            // in the path and in the password are doubled so that they stay inside the SQL
            // literals.
            var backupFilePath = DbFileHelper.GetNewBackupFilePath(command.BackupDirectory);
            var createPasswordBackup = command.CreatePasswordBackup;
            var password = command.Password;

            var sqlExecutor = new SqlExecutor(password);

            // attach the backup database with its encryption key
            await sqlExecutor.ExecuteSqlAsync(@$"
PRAGMA defer_foreign_keys = on;
PRAGMA foreign_keys = on;
ATTACH DATABASE '{backupFilePath?.Replace("'", "''")}' AS Backup KEY '{password?.Replace("'", "''")}';

");
            // confirm password encoding
            await sqlExecutor.ExecuteSqlAsync(@$"
PRAGMA cipher_default_kdf_iter = 64000;
PRAGMA cipher_page_size = 1024;
PRAGMA cipher_kdf_algorithm = HMAC_SHA256; 
PRAGMA cipher_hmac_algorithm = HMAC_SHA256;
");

            try
            {
                var usersQuery = await Query.PasswordBackupUsers(sqlExecutor, createPasswordBackup);

                var users = sqlExecutor.ExecuteAndGetResults<User>(usersQuery);
                var rights = sqlExecutor.ExecuteAndGetResults<UserRight>(Query.UserRights);
                var sites = sqlExecutor.ExecuteAndGetResults<Site>(Query.Sites);



                var dataManager = await sqlExecutor.GetDataManagerAsync();


                await dataManager.InsertIntoAsync("Users", users);
                await dataManager.InsertIntoAsync("UserRights", rights);
                await dataManager.InsertIntoAsync("Sites", sites);

                Console.WriteLine($"Backup users, user rights, and sites completed: {backupFilePath}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during backup users, user rights, and sites: {ex.Message}");
                Console.WriteLine($"Error during backup users, user rights, and sites: {ex.StackTrace}");
                throw;
            }
        }
    }
}
