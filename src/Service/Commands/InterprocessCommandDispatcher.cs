/*
 * Finds a command type by its class name, reads its JSON with web defaults, and hands it to a
 * handler whose generic interface takes that exact type, trying base types in turn when none does.
 * A new handler is built for each command, its HandleAsync called by reflection, and for a handler
 * with a response type the awaited task's result is returned.
 */
using System.Text.Json;
using AlreBex.Service.Handlers;

namespace AlreBex.Service.Commands
{
    /// <summary>
    /// Hands a command to the handler of its type (or of one of its base types) and returns the
    /// handler's response, or null for a handler without one.
    /// </summary>
    public static class InterprocessCommandDispatcher
    {
        /// <summary>
        /// Web defaults: camel-case names, matched without regard to case.
        /// </summary>
        public static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

        /// <summary>
        /// All types of the assembly are read once, on first use.
        /// </summary>
        private static readonly Type[] types = typeof(InterprocessCommandDispatcher).Assembly.GetTypes();

        public static Type? FindCommandType(string commandId)
            => types.FirstOrDefault(t => t.Name == commandId && typeof(IAlreBexCommand).IsAssignableFrom(t) && !t.IsAbstract);

        public static async Task<object?> DispatchAsync(string commandId, string json)
        {
            var commandType = FindCommandType(commandId)
                ?? throw new KeyNotFoundException($"Unknown command: {commandId}");
            // Empty or blank JSON becomes "{}", a command with default values; a JSON null throws.
            var command = (IAlreBexCommand)(JsonSerializer.Deserialize(string.IsNullOrWhiteSpace(json) ? "{}" : json, commandType, JsonOptions)
                ?? throw new InvalidOperationException($"Empty command: {commandId}"));
            return await DispatchAsync(command);
        }

        public static async Task<object?> DispatchAsync(IAlreBexCommand command)
        {
            // The command's own type comes first, then each base type, so a handler of the derived
            // type wins over one of its base.
            for (var commandType = command.GetType(); commandType != null; commandType = commandType.BaseType)
            {
                foreach (var handlerType in types.Where(t => !t.IsAbstract && t.IsClass))
                {
                    var contract = handlerType.GetInterfaces().FirstOrDefault(i => i.IsGenericType
                        && (i.GetGenericTypeDefinition() == typeof(IAlreBexCommandHandler<>) || i.GetGenericTypeDefinition() == typeof(IAlreBexCommandHandler<,>))
                        && i.GetGenericArguments()[0] == commandType);
                    if (contract == null)
                    {
                        continue;
                    }

                    // A handler needs a public parameterless constructor; a fresh one serves each
                    // command.
                    var handler = Activator.CreateInstance(handlerType)!;
                    // Only handlers that declare InputCommandToken receive the command this way.
                    handlerType.GetProperty("InputCommandToken")?.SetValue(handler, command);
                    // A handler that throws before returning its task comes out wrapped in a
                    // TargetInvocationException; a faulted task rethrows at the await.
                    var task = (Task)contract.GetMethod("HandleAsync")!.Invoke(handler, new object?[] { command })!;
                    await task;
                    // The result type is known only at run time, so Result is read by reflection,
                    // after the await has completed the task.
                    return contract.GetGenericArguments().Length == 2 ? task.GetType().GetProperty("Result")!.GetValue(task) : null;
                }
            }

            throw new KeyNotFoundException($"No handler for the command {command.CommandId}");
        }
    }
}
