/*
 * Sends commands as HTTP POST requests to the local command service and reads the JSON replies.
 * Every connection goes to the loopback address on INTERPROCESS_SOCKET_PORT, whatever host the
 * request URL names. Request paths are the command ids, relative to the command base address.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace AlreBex.Web.Services.Client
{
    public class ApiClient : IDisposable
    {
        private readonly ApiOptions apiOptions;
        private readonly HttpClient httpClient;
        /// <summary>
        /// One shared option set for requests and replies: camelCase names on output and
        /// case-insensitive matching on input.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase // Fonctionne pour backupDirectory
        };

        public ApiClient(ApiOptions apiOptions)
        {
            this.apiOptions = apiOptions;

            var socketsHandler = new SocketsHttpHandler
            {
                ConnectCallback = async (_, cancellationToken) =>
                {
                    // Ignores the connection context. A failed connect disposes the socket and
                    // rethrows, while a successful one hands the socket to a NetworkStream that
                    // owns it and later closes it.
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    var endpoint = new IPEndPoint(IPAddress.Loopback, SHARED_CONSTANTS.INTERPROCESS_SOCKET_PORT);
                    try
                    {
                        await socket.ConnectAsync(endpoint, cancellationToken);
                    }
                    catch
                    {
                        socket.Dispose();
                        throw;
                    }
                    return new NetworkStream(socket, ownsSocket: true);
                }
            };

            httpClient = new HttpClient(socketsHandler)
            {
                Timeout = TimeSpan.FromMilliseconds(7200000), //time out set to 7200 seconds
                BaseAddress = new Uri(SHARED_CONSTANTS.INTERPROCESS_COMMAND_ADDRESS + "/command/")
            };
        }

        private HttpRequestMessage GetPostRequest(IAlreBexCommand commandInstance)
        {

            //To avoid HTTP/1.0 readability issue on server side
            if (commandInstance is HttpContent)
            {
                // Commands that are themselves HttpContent go to apiOptions.BaseUrl plus core/v1/
                // and the id. They are sent as the body unchanged, over HTTP/1.1 or higher.
                HttpRequestMessage contentRequest = new(HttpMethod.Post, apiOptions.BaseUrl + "core/v1/" + commandInstance.CommandId);
                contentRequest.Version = new Version(1, 1);
                contentRequest.VersionPolicy = HttpVersionPolicy.RequestVersionOrHigher;

                contentRequest.Content = commandInstance as HttpContent;

                return contentRequest;
            }

            var request = new HttpRequestMessage(HttpMethod.Post, commandInstance.CommandId);

            Type commandType = commandInstance.GetType();
            // Serialised by runtime type, so members of derived command records are included.
            var json = JsonSerializer.Serialize(commandInstance, commandType, jsonOptions);
            Console.WriteLine("Generated JSON for command: " + commandInstance.CommandId);  // To debug the command sent

            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return request;
        }

        public async Task<TOutput> PostAsync<TOutput>(IAlreBexCommand commandInstance)
        {
            using HttpRequestMessage request = GetPostRequest(commandInstance);
            using HttpResponseMessage response = await httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();

            string responseContent = await response.Content.ReadAsStringAsync();
            try
            {
                // A non-success status throws before the body is read. A body of null, or one that
                // fails to parse, is logged with the raw text and rethrown wrapped in
                // InvalidOperationException.
                return JsonSerializer.Deserialize<TOutput>(responseContent, jsonOptions)
                       ?? throw new InvalidOperationException($"Could not deserialize response into {typeof(TOutput).FullName}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{ex?.Message} -----> {responseContent}");
                throw new InvalidOperationException("An error occurend when parsing output message: " + ex?.Message, ex);
            }
        }

        public async Task PostAsync(IAlreBexCommand commandInstance)
        {
            using HttpRequestMessage request = GetPostRequest(commandInstance);
            using HttpResponseMessage response = await httpClient.SendAsync(request);
            // Uses the same request path, but the response body is ignored.
            response.EnsureSuccessStatusCode();
        }

        public void Dispose()
        {
            // Disposing the HttpClient also disposes its sockets handler.
            GC.SuppressFinalize(this);
            httpClient.Dispose();
        }
    }
}
