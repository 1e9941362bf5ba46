/*
 * Forwards server commands to a separate client program over HTTP. OssConduitLocator holds one
 * OssConduit for the whole process, and every dispatch shares one static HttpClient. Each command
 * is posted as JSON to the ALREBEX_CLIENT_URL address followed by its CommandId. A null command or
 * an unset address ends the call with nothing sent, and a failed post is logged instead of thrown.
 */
using System.Net.Http.Json;
using AlreBex.Processes;
using AlreBex.Service.Commands;

namespace AlreBex.Service.Processes;

public static class OssConduitLocator
{
    private static readonly OssConduit conduit = new();

    public static OssConduit GetOssConduit() => conduit;
}

/// <summary>
/// Hands server commands to the client program: each is posted as JSON to
/// ALREBEX_CLIENT_URL/{CommandId}.
/// </summary>
public class OssConduit
{
    private static readonly HttpClient httpClient = new();

    public async Task DispatchServerCommandToClientAsync(IAlreBexCommand? command)
    {
        if (command == null)
        {
            return;
        }

        var clientUrl = Environment.GetEnvironmentVariable("ALREBEX_CLIENT_URL");
        if (string.IsNullOrWhiteSpace(clientUrl))
        {
            Console.WriteLine($"No client configured (ALREBEX_CLIENT_URL): {command.CommandId} is not handed on.");
            return;
        }

        try
        {
            // A trailing slash on the address is dropped before the id is appended, so no double
            // slash appears. Serializing by the runtime type keeps a derived command's own
            // properties, and the dispatcher's JsonOptions are reused.
            using var response = await httpClient.PostAsync($"{clientUrl.TrimEnd('/')}/{command.CommandId}", JsonContent.Create(command, command.GetType(), options: InterprocessCommandDispatcher.JsonOptions));
            // Turns any non-success status into an exception, so it reaches the same catch and log
            // as a network failure.
            response.EnsureSuccessStatusCode();
            Console.WriteLine($"{command.CommandId} handed on to the client.");
        }
        catch (Exception ex)
        {
            Logger.CaptureException(ex, "Error", $"The client did not receive {command.CommandId}.");
        }
    }
}
