/*
 * Runs the command service. BuildAsync binds the web host to the shared interprocess address,
 * prepares the app database and maps one POST route. That route reads the raw body as text, passes
 * it with the command id from the path to InterprocessCommandDispatcher, and turns the outcome
 * into a JSON reply. Main only builds and runs the app.
 */
using AlreBex;
using AlreBex.Service.Commands;
using AlreBex.Service.Helpers;

namespace AlreBex.Service
{
    /// <summary>
    /// The command service: POST /command/{CommandId} with the command's JSON reaches its handler.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var app = await BuildAsync(args);
            await app.RunAsync();
        }

        public static async Task<WebApplication> BuildAsync(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(SHARED_CONSTANTS.INTERPROCESS_COMMAND_ADDRESS);
            var app = builder.Build();

            // This is awaited before BuildAsync returns, so the database is ready before RunAsync
            // starts taking requests.
            await DbFileHelper.PrepareAppDatabaseAsync();
            Console.WriteLine($"Database: {CONFIGURATIONS.APP_DATABASE_FILEPATH}");

            app.MapPost("/command/{commandId}", async (string commandId, HttpRequest request) =>
            {
                using var reader = new StreamReader(request.Body);
                var json = await reader.ReadToEndAsync();
                try
                {
                    var response = await InterprocessCommandDispatcher.DispatchAsync(commandId, json);
                    // A null result still answers 200, with an empty JSON object written using the
                    // dispatcher's JSON options.
                    return Results.Json(response ?? new { }, InterprocessCommandDispatcher.JsonOptions);
                }
                catch (KeyNotFoundException ex)
                {
                    // A KeyNotFoundException raised while dispatching becomes a 404 that carries
                    // its message.
                    return Results.NotFound(new { error = ex.Message });
                }
                catch (Exception ex)
                {
                    // An exception from a handler called by reflection arrives wrapped in
                    // TargetInvocationException. Unwrapping it reports the handler's own message
                    // with status 500.
                    var error = (ex as System.Reflection.TargetInvocationException)?.InnerException ?? ex;
                    return Results.Json(new { error = error.Message }, statusCode: StatusCodes.Status500InternalServerError);
                }
            });

            return app;
        }
    }
}
