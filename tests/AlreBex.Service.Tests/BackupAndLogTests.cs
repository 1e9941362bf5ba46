/*
 * Calls the service's backup, restore and log commands over HTTP through the shared service
 * fixture, after seeding its live SQLite database directly with service.Sql. Backups go to a fresh
 * folder from NewFolder so that each backup file is found alone. ServiceFixture.Sql then opens
 * that file to read the rows back, optionally with another password. Errors come back as status
 * 500 with the message in the body, and an unknown command gives 404.
 */
using System.Net;
using System.Text.Json;

namespace AlreBex.Service.Tests;

[Collection("service")]
public class BackupAndLogTests(ServiceFixture service)
{
    /// <summary>
    /// A random folder per call keeps backups from different tests apart.
    /// </summary>
    private string NewFolder() => Path.Combine(service.DataFolder, Guid.NewGuid().ToString("N"));

    private async Task<string> BackupAsync(string folder)
    {
        // createPasswordBackup is false because the password backup fails on SQLite, as shown
        // further down.
        var (status, body) = await service.PostAsync("BackupDatabaseCommand",
            $$"""{"password":"{{CONFIGURATIONS.APP_DATABASE_ENCRYPTION_PASSWORD}}","backupDirectory":"{{folder}}","createPasswordBackup":false}""");
        // The response body is the failure message, so a failed backup shows the server's error.
        Assert.True(status == HttpStatusCode.OK, body);
        // The backup must produce exactly one file in the new folder.
        return Assert.Single(Directory.GetFiles(folder));
    }

    [Fact]
    public async Task Backup_writes_an_encrypted_file_holding_users_rights_and_sites()
    {
        service.Sql("DELETE FROM Users; DELETE FROM UserRights; DELETE FROM Sites; INSERT INTO Users VALUES ('jdupont','Jean','Dupont',0); INSERT INTO UserRights (Logon,[Right]) VALUES ('jdupont','Admin'); INSERT INTO Sites (Title) VALUES ('Clinique Nord')");

        var file = await BackupAsync(NewFolder());

        // Rows come back with their columns joined by "|".
        Assert.Equal(["jdupont|Jean|Dupont|0"], ServiceFixture.Sql(file, "SELECT * FROM Users"));
        Assert.Equal(["1|jdupont|Admin"], ServiceFixture.Sql(file, "SELECT * FROM UserRights"));
        Assert.Equal(["Clinique Nord"], ServiceFixture.Sql(file, "SELECT Title FROM Sites"));
        // Opening the backup with another password fails, so the file is encrypted.
        Assert.ThrowsAny<Exception>(() => ServiceFixture.Sql(file, "SELECT * FROM Users", "autre mot de passe"));
    }

    [Fact]
    public async Task Restore_puts_the_backup_rows_back_into_the_live_database()
    {
        service.Sql("DELETE FROM Users; INSERT INTO Users VALUES ('mmartin','Marie','Martin',1)");
        var folder = NewFolder();
        await BackupAsync(folder);
        // The live table is emptied after the backup, so the row found below can only have come
        // from the restore.
        service.Sql("DELETE FROM Users");

        var (status, body) = await service.PostAsync("RestoreBackupCommand",
            $$"""{"password":"{{CONFIGURATIONS.APP_DATABASE_ENCRYPTION_PASSWORD}}","backupDirectory":"{{folder}}","createPasswordBackup":false}""");

        Assert.True(status == HttpStatusCode.OK, body);
        Assert.Equal(["mmartin|Marie|Martin|1"], service.Sql("SELECT * FROM Users"));
    }

    [Fact]
    public async Task Backup_and_restore_report_their_errors()
    {
        var wrongPassword = await service.PostAsync("BackupDatabaseCommand", $$"""{"password":"faux","backupDirectory":"{{NewFolder()}}","createPasswordBackup":false}""");
        Assert.Equal(HttpStatusCode.InternalServerError, wrongPassword.Status);
        // With the wrong key SQLite cannot read the database, and its error text is passed on in
        // the body.
        Assert.Contains("not a database", wrongPassword.Body);

        var missing = await service.PostAsync("RestoreBackupCommand", $$"""{"password":"x","backupDirectory":"{{NewFolder()}}","createPasswordBackup":false}""");
        Assert.Equal(HttpStatusCode.InternalServerError, missing.Status);
        // A folder with no backup file is reported rather than restored.
        Assert.Contains("No backup in", missing.Body);

        // The password backup runs SELECT ... INTO, which SQLite does not know.
        var passwordBackup = await service.PostAsync("BackupDatabaseCommand", $$"""{"password":"{{CONFIGURATIONS.APP_DATABASE_ENCRYPTION_PASSWORD}}","backupDirectory":"{{NewFolder()}}"}""");
        Assert.Equal(HttpStatusCode.InternalServerError, passwordBackup.Status);
        Assert.Contains("INTO", passwordBackup.Body);

        // An unknown command name gives 404 rather than 500.
        Assert.Equal(HttpStatusCode.NotFound, (await service.PostAsync("NoSuchCommand", "{}")).Status);
    }

    [Fact]
    public async Task A_saved_server_log_is_reported_by_get_server_logs()
    {
        // The service log read back below takes its user and its version from this Errorlog row.
        service.Sql("DELETE FROM ServiceLogs; DELETE FROM Errorlog; INSERT INTO Errorlog (DateTime, CodeApp, CodeVersion, Verbosity, [User], Error, Exception) VALUES ('2026-12-14 11:00:00','Recorder','1.2','Warn','jdupont','Disque plein','IOException')");

        var saved = await service.PostAsync("SaveServerLogCommand", """{"log":{"serviceId":"SRV-1","serviceTimeClocked":"20261214101500123","state":2,"verbosity":"Info"}}""");
        Assert.Equal(HttpStatusCode.OK, saved.Status);
        var (status, body) = await service.PostAsync("GetServerLogsCommand", "{}");

        Assert.Equal(HttpStatusCode.OK, status);
        var logs = JsonDocument.Parse(body).RootElement;
        Assert.True(logs.GetProperty("containsData").GetBoolean());
        Assert.Equal(2, logs.GetProperty("state").GetInt32());
        // The unique id joins the Errorlog user and the saved serviceTimeClocked with a space, and
        // the version joins CodeApp and CodeVersion.
        Assert.Equal("jdupont 20261214101500123", logs.GetProperty("uniqueServiceId").GetString());
        Assert.Equal("Recorder 1.2", logs.GetProperty("serviceVersion").GetString());
    }
}
