/*
 * Base record for commands, holding an id, a UTC creation time and string parameters; ExecuteAsync
 * hands the command to InterprocessCommandDispatcher.
 */
using AlreBex.Service.Commands;

namespace AlreBex.Service.Communications
{
    // CORE
    public record Command : IAlreBexCommand
    {
        public string CommandId { get; }
        public DateTime CreatedAtUTC { get; } = DateTime.Now.ToUniversalTime();
        public Dictionary<string, string> Parameters { get; set; } = new();

        public Command(string commandId = "")
        {
            CommandId = commandId;
            // A blank id becomes the runtime type name, so a derived record built without an id is
            // named after its own class.
            if (string.IsNullOrWhiteSpace(CommandId))
            {
                CommandId = GetType().Name;
            }
        }

        public async Task ExecuteAsync()
        {
            await InterprocessCommandDispatcher.DispatchAsync(this);
        }
    }
}
