/*
 * Drives the running service through its command endpoint and checks what each command leaves
 * behind: folders and files, static recording counters, JSON answers and rows in the app database.
 * Because every test in the collection shares one service and one database, each test first clears
 * and seeds the tables it reads with SQL through the fixture. One test also stands up a local
 * HttpListener as the client so that it can capture the command the service forwards on.
 */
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
        // The continuation waits for exactly one request, reads its body and closes the response
        // so the service's outgoing call can finish; it is set up before the post so the listener
        // is already waiting.
        var received = client.GetContextAsync().ContinueWith(t =>
        {
            var body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
            t.Result.Response.Close();
            return (t.Result.Request.Url!.AbsolutePath, body);
        });
        // This variable sends the forwarded command to the local listener; clearing it in finally
        // keeps later tests from forwarding anywhere.
        Environment.SetEnvironmentVariable("ALREBEX_CLIENT_URL", $"http://127.0.0.1:{port}");
        try
        {
            var (status, _) = await service.PostAsync("CreateFolderConfigurationToken", JsonSerializer.Serialize(new { directory = folder }));

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True(Directory.Exists(Path.Combine(folder, "Inbox")));
            // The ini file must hold the outbox path built from the requested folder with a
            // forward slash.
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
        // With UserRights empty, recording is not authorised, so the first token must leave all
        // three counters as they were.
        service.Sql("DELETE FROM UserRights");
        // The counters are static and live as long as the service, so the test compares deltas
        // against a snapshot instead of absolute values.
        var before = (AudioRecording.RecordsCount, AudioRecording.dictationDuration, AudioRecording.instructionDuration);
        await service.PostAsync("RecordingToken", """{"dictationDuration":30,"instructionDuration":5}""");
        Assert.Equal(before, (AudioRecording.RecordsCount, AudioRecording.dictationDuration, AudioRecording.instructionDuration));

        service.Sql("INSERT INTO UserRights (Logon,[Right]) VALUES ('jdupont','Recording')");
        await service.PostAsync("RecordingToken", """{"dictationDuration":30,"instructionDuration":5}""");
        await service.PostAsync("RecordingToken", """{"dictationDuration":12,"instructionDuration":0}""");

        // Two authorised tokens give a count of +2, dictation 30 + 12 = 42 and instruction 5 + 0 =
        // 5.
        Assert.Equal(before.RecordsCount + 2, AudioRecording.RecordsCount);
        Assert.Equal(before.dictationDuration + 42, AudioRecording.dictationDuration);
        Assert.Equal(before.instructionDuration + 5, AudioRecording.instructionDuration);
    }

    [Fact]
    public async Task List_values_come_back_comma_separated_in_their_order()
    {
        // The Priority rows are inserted out of order (Normale 2, Haute 1), so the expected
        // Haute,Normale shows the lists are sorted on the third column; Script has no rows and
        // must come back null.
        service.Sql("DELETE FROM ListValues; INSERT INTO ListValues VALUES ('Priority','Normale',2),('Priority','Haute',1),('DictationType','Courrier',1)");

        var (_, body) = await service.PostAsync("GetListValuesRequest", "{}");

        var lists = JsonDocument.Parse(body).RootElement;
        Assert.Equal("Haute,Normale", lists.GetProperty("priority").GetString());
        Assert.Equal("Courrier", lists.GetProperty("dictationType").GetString());
        Assert.Equal(JsonValueKind.Null, lists.GetProperty("script").ValueKind);
    }

    [Fact]
    public async Task Workstack_refresh_rebuilds_the_work_lists_and_their_details()
    {
        // W1 is entered and unsent, W2 is entered and already Sent, and W3 is Closed; only W1 also
        // has an inbound report and a resource link.
        service.Sql("""
            DELETE FROM WorkList; DELETE FROM WorkList3; DELETE FROM WorkList7; DELETE FROM Errorlog; DELETE FROM DictationTopics; DELETE FROM MtInboundTest; DELETE FROM ResourceLinks;
            INSERT INTO DictationTopics VALUES ('T1','2026-12-14 08:00:00','jdupont',2);
            INSERT INTO MtInboundTest (Id,InboundReportId,ModifiedUtc,ReportTitle) VALUES ('W1','R1','2026-12-14 09:10:00','Compte rendu');
            INSERT INTO ResourceLinks VALUES ('W1','patient','P1','R1',NULL);
            INSERT INTO WorkList (Id,DictationId,CreatedBy,PerformedBy,CreatedUTC,WorkFlowState,CMS_SendState,DictationTopicId) VALUES
              ('W1','D1','jdupont','jdupont','2026-12-14 09:00:00','WorkStackEntered','','T1'),
              ('W2','D2','jdupont','jdupont','2026-12-14 10:00:00','WorkStackEntered','Sent','T1'),
              ('W3','D3','jdupont','jdupont','2026-12-14 11:00:00','Closed','','T1')
            """);

        var (status, body) = await service.PostAsync("WorkstackRefreshToken", """{"message":"rafraichir"}""");

        // The response body is the failure message, so a failing run shows the service's answer.
        Assert.True(status == HttpStatusCode.OK, body);
        // Only the unsent entered item lands in WorkList3, only the sent one lands in WorkList7
        // with its send state, and the details join W1 to its topic and report title; an empty
        // Errorlog shows that no refresh step failed.
        Assert.Equal(["W1"], service.Sql("SELECT Id FROM WorkList3"));
        Assert.Equal(["D2|W2|Sent"], service.Sql("SELECT DictationId, Id, CMS_SendState FROM WorkList7"));
        Assert.Equal(["W1|T1|Compte rendu"], service.Sql("SELECT Id, na, ReportTitle FROM WorkListDetails"));
        Assert.Empty(service.Sql("SELECT Error FROM Errorlog"));
    }

    [Fact]
    public async Task Dictation_data_list_reads_the_sending_list_and_reports_its_sql_errors()
    {
        // Empty parameters give an answer with no columns and no results.
        var empty = await service.PostAsync("GetDictationDataListRequest", """{"parameters":{}}""");
        Assert.Equal("""{"dataListColumns":[],"results":[]}""", empty.Body);

        service.Sql("""
            DELETE FROM WorkList; DELETE FROM Users; DELETE FROM DictationTopics; DELETE FROM Sites;
            INSERT INTO Users VALUES ('jdupont','Jean','Dupont',0);
            INSERT INTO Sites VALUES (3,'Clinique Nord');
            INSERT INTO DictationTopics VALUES ('T1','2026-12-14 08:00:00','jdupont',2);
            INSERT INTO WorkList (Id,DictationId,CreatedBy,PerformedBy,CreatedUTC,WorkFlowState,CMS_SendState,DictationTopicId,SiteId) VALUES
              ('W2','D2','jdupont','jdupont','2026-12-14 10:00:00','WorkStackEntered','Sent','T1',3),
              ('W3','D3','jdupont','jdupont','2026-12-14 11:00:00','WorkStackEntered','Draft','T1',3)
            """);

        // Ordered by job and dictation creation time, with no status filter: one line per author and topic.
        var byCreation = await service.PostAsync("GetDictationDataListRequest", """{"parameters":{"JobOrder":"JOBREPORTCREATEDUTC","DictationOrder":"DICTATIONCREATEDUTC","ViewCriteria":""}}""");
        Assert.True(byCreation.Status == HttpStatusCode.OK, byCreation.Body);
        // W2 and W3 share author and topic and collapse into one line. Its Body joins the user's
        // first and last names, then a slash and the topic's fourth column (2), and CreatedUTC is
        // the later W3 time.
        var line = Assert.Single(JsonDocument.Parse(byCreation.Body).RootElement.GetProperty("results").EnumerateArray());
        Assert.Equal("Jean Dupont/2", line.GetProperty("Body").GetString());
        Assert.Equal("2026-12-14 11:00:00", line.GetProperty("CreatedUTC").GetString());

        // Another dictation order reads the union sub-query alone, its work-flow state given as a value.
        var byUnion = await service.PostAsync("GetDictationDataListRequest", """{"parameters":{"JobOrder":"JOBREPORTCREATEDUTC","WorkFlowState":"WorkStackEntered","ViewCriteria":""}}""");
        Assert.True(byUnion.Status == HttpStatusCode.OK, byUnion.Body);
        // The answer must carry the union sub-query's creation-time column.
        Assert.Contains("EKranDictationCreatedUTC", byUnion.Body);

        // Any other job order reads the WDL test query, whose table does not exist.
        var other = await service.PostAsync("GetDictationDataListRequest", """{"parameters":{"ViewCriteria":"","TableSubQuery":"SELECT 1"}}""");
        // A failed query is reported in the body with the BAD_SERVICE code.
        Assert.Contains("BAD_SERVICE", other.Body);
    }
}
