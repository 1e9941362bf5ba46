/*
 * Starts the whole service in-process for tests: a new temporary data folder and a free loopback
 * port are put in the environment, the program is built with no arguments and started, and an HTTP
 * client is aimed at its command address. Tests post JSON commands by id and read or change the
 * app database directly with SQL scripts, seeing each row as one string. The app is disposed and
 * the data folder deleted once the collection ends.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using AlreBex.Service.Helpers;

namespace AlreBex.Service.Tests;

/// <summary>
/// The service started as its program starts, on a free loopback port, over a new data folder.
/// </summary>
public sealed class ServiceFixture : IAsyncLifetime
{
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("alrebex-service-").FullName;
    public HttpClient Client { get; } = new();
    private WebApplication? app;

    /// <summary>
    /// Binding to port 0 lets the system choose an unused loopback port; the listener is stopped at
    /// once so the number can be handed to the service or to a test's own listener.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public async Task InitializeAsync()
    {
        // Both variables are set before BuildAsync so the program built here sees the temporary
        // folder and the chosen port.
        Environment.SetEnvironmentVariable("ALREBEX_DATA", DataFolder);
        Environment.SetEnvironmentVariable("ALREBEX_PORT", FreePort().ToString());
        app = await Program.BuildAsync([]);
        await app.StartAsync();
        Client.BaseAddress = new Uri(SHARED_CONSTANTS.INTERPROCESS_COMMAND_ADDRESS + "/command/");
    }

    public async Task DisposeAsync()
    {
        // The app is disposed before the folder is deleted, and the folder goes recursively with
        // everything the tests wrote into it.
        if (app != null) await app.DisposeAsync();
        Directory.Delete(DataFolder, true);
    }

    /// <summary>
    /// The relative command id is joined to the base address, so RecordingToken is posted to the
    /// command address under /command/RecordingToken; status and body come back for error statuses
    /// as well.
    /// </summary>
    public async Task<(HttpStatusCode Status, string Body)> PostAsync(string commandId, string json)
    {
        using var response = await Client.PostAsync(commandId, new StringContent(json, Encoding.UTF8, "application/json"));
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    public static List<string> Sql(string databaseFile, string script, string? password = null)
    {
        // The app database password is used when none is given.
        using var connection = DbFileHelper.Open(databaseFile, password ?? CONFIGURATIONS.APP_DATABASE_ENCRYPTION_PASSWORD);
        // Each row of every returned table becomes its column values joined by a bar, so a row
        // (D2, W2, Sent) gives D2|W2|Sent.
        return SQLiteScriptExecutor.RunScript(connection, script)
            .SelectMany(t => t.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)))
            .ToList();
    }

    public List<string> Sql(string script) => Sql(CONFIGURATIONS.APP_DATABASE_FILEPATH, script);
}

/// <summary>
/// Every test class marked with this collection shares one fixture instance, so they run one after
/// another against the same service and the same database.
/// </summary>
[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>;
