using System.Net;
using System.Text.Json;
using AlreBex.Service.Server;

namespace AlreBex.Service.Tests;

[Collection("service")]
public class WorkTests(ServiceFixture service)
{
    [Fact]
    public async Task Create_folder_configuration_runs_the_shipped_script_then_hands_the_command_to_the_client()
    {
        var folder = Path.Combine(service.DataFolder, "connecteur");
        var port = ServiceFixture.FreePort();
        using var client = new HttpListener();
        client.Prefixes.Add($"http://127.0.0.1:{port}/");
        client.Start();
        var received = client.GetContextAsync().ContinueWith(t =>
        {
            var body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
            t.Result.Response.Close();
            return (t.Result.Request.Url!.AbsolutePath, body);
        });
        Environment.SetEnvironmentVariable("ALREBEX_CLIENT_URL", $"http://127.0.0.1:{port}");
        try
        {
            var (status, _) = await service.PostAsync("CreateFolderConfigurationToken", JsonSerializer.Serialize(new { directory = folder }));

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True(Directory.Exists(Path.Combine(folder, "Inbox")));
            Assert.Contains($"Outbox={folder}/Outbox", File.ReadAllText(Path.Combine(folder, "folder_configuration.ini")));
            var (path, body) = await received;
            Assert.Equal("/CreateFolderConfigurationToken", path);
            Assert.Contains(folder, body);
        }
        finally
        {
            Environment.SetEnvironmentVariable("ALREBEX_CLIENT_URL", null);
        }
    }

    [Fact]
    public async Task Recording_tokens_are_counted_only_once_recording_is_authorised()
    {
        service.Sql("DELETE FROM UserRights");
        var before = (AudioRecording.RecordsCount, AudioRecording.dictationDuration, AudioRecording.instructionDuration);
        await service.PostAsync("RecordingToken", """{"dictationDuration":30,"instructionDuration":5}""");
        Assert.Equal(before, (AudioRecording.RecordsCount, AudioRecording.dictationDuration, AudioRecording.instructionDuration));

        service.Sql("INSERT INTO UserRights (Logon,[Right]) VALUES ('jdupont','Recording')");
        await service.PostAsync("RecordingToken", """{"dictationDuration":30,"instructionDuration":5}""");
        await service.PostAsync("RecordingToken", """{"dictationDuration":12,"instructionDuration":0}""");

        Assert.Equal(before.RecordsCount + 2, AudioRecording.RecordsCount);
        Assert.Equal(before.dictationDuration + 42, AudioRecording.dictationDuration);
        Assert.Equal(before.instructionDuration + 5, AudioRecording.instructionDuration);
    }

    [Fact]
    public async Task List_values_come_back_comma_separated_in_their_order()
    {
        service.Sql("DELETE FROM ListValues; INSERT INTO ListValues VALUES ('Priority','Normale',2),('Priority','Haute',1),('DictationType','Courrier',1)");

        var (_, body) = await service.PostAsync("GetListValuesRequest", "{}");

        var lists = JsonDocument.Parse(body).RootElement;
        Assert.Equal("Haute,Normale", lists.GetProperty("priority").GetString());
        Assert.Equal("Courrier", lists.GetProperty("dictationType").GetString());
        Assert.Equal(JsonValueKind.Null, lists.GetProperty("script").ValueKind);
    }

    [Fact]
    public async Task Workstack_refresh_refills_the_work_list_then_stops_at_the_ambiguous_statement()
    {
        service.Sql("""
            DELETE FROM WorkList; DELETE FROM WorkList3; DELETE FROM Errorlog;
            INSERT INTO WorkList (Id,DictationId,CreatedBy,PerformedBy,CreatedUTC,WorkFlowState,CMS_SendState) VALUES
              ('W1','D1','jdupont','jdupont','2026-12-14 09:00:00','WorkStackEntered',''),
              ('W2','D2','jdupont','jdupont','2026-12-14 10:00:00','WorkStackEntered','Sent'),
              ('W3','D3','jdupont','jdupont','2026-12-14 11:00:00','Closed','')
            """);

        var (status, _) = await service.PostAsync("WorkstackRefreshToken", """{"message":"rafraichir"}""");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(["W1"], service.Sql("SELECT Id FROM WorkList3"));
        // The WorkList7 statement groups by PerformedBy, a column of both WorkList and DictationTopics
        // (the details statement reads DT.PerformedBy), and selects W.DictationId, which its CTE lacks.
        Assert.Contains(service.Sql("SELECT Error FROM Errorlog"), e => e.Contains("ambiguous column name: PerformedBy"));
    }

    [Fact]
    public async Task Dictation_data_list_answers_empty_without_parameters_and_reports_its_sql_errors()
    {
        var empty = await service.PostAsync("GetDictationDataListRequest", """{"parameters":{}}""");
        Assert.Equal("""{"dataListColumns":[],"results":[]}""", empty.Body);

        // Ordered by job creation time, the sending list's sub-query groups by PerformedBy, held by WorkList and DictationTopics.
        var byCreation = await service.PostAsync("GetDictationDataListRequest", """{"parameters":{"JobOrder":"JOBREPORTCREATEDUTC","DictationOrder":"DICTATIONCREATEDUTC","ViewCriteria":""}}""");
        Assert.Equal(HttpStatusCode.InternalServerError, byCreation.Status);
        Assert.Contains("ambiguous column name: PerformedBy", byCreation.Body);

        // Any other job order reads the WDL test query, whose table does not exist.
        var other = await service.PostAsync("GetDictationDataListRequest", """{"parameters":{"ViewCriteria":"","TableSubQuery":"SELECT 1"}}""");
        Assert.Contains("BAD_SERVICE", other.Body);
    }
}
