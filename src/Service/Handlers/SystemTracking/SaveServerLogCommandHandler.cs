/*
 * Stores one server log. It stamps ServiceLogUploadTime with the current UTC time before
 * converting the log, so the stored ServiceLogs row carries that stamp, and it inserts the row as
 * a one-row batch.
 */
using AlreBex.Service.Communications;
using AlreBex.Service.Helpers;

namespace AlreBex.Service.Handlers.SystemTracking
{
    public class SaveServerLogCommandHandler : IAlreBexCommandHandler<SaveServerLogCommand>
    {
        public async Task HandleAsync(SaveServerLogCommand command)
        {
            var dataManager = await new SqlExecutor("").GetDataManagerAsync();

            command.Log.ServiceLogUploadTime = DateTime.UtcNow;
            var data = new[] { ServerServiceLog.ToDictionary(command.Log) };
            await dataManager.InsertIntoAsync("ServiceLogs", data).ConfigureAwait(false);
        }
    }
}
