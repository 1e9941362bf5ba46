/*
 * Messages for reading and saving service logs: two commands, the response with the service's
 * state, and the log row with its conversion to a column-value dictionary.
 */
namespace AlreBex.Service.Communications
{
    public record GetServerLogsCommand : Command;

    /// <summary>
    /// The log to save travels as the record's one positional member.
    /// </summary>
    public record SaveServerLogCommand(ServerServiceLog Log) : Command;

    public class GetLogsResponse
    {
        public bool ContainsData { get; set; }
        public string Verbosity { get; set; } = string.Empty;
        public string ServiceVersion { get; set; } = string.Empty;
        public string UniqueServiceId { get; set; } = string.Empty;
        public DateTime? LastReceivedServiceLogUtc { get; set; }
        public int State { get; set; }
    }

    /// <summary>
    /// A log line sent by a service, stored as a row of ServiceLogs.
    /// </summary>
    public class ServerServiceLog
    {
        public string ServiceId { get; set; } = string.Empty;
        // yyyyMMddHHmmss followed by fractions of a second
        public string ServiceTimeClocked { get; set; } = string.Empty;
        public int State { get; set; }
        public string Verbosity { get; set; } = string.Empty;
        public DateTime ServiceLogUploadTime { get; set; }

        /// <summary>
        /// Keys are the property names, as column names; the upload time becomes text without
        /// fractions, so 14:03:27.450 is written as 14:03:27.
        /// </summary>
        public static Dictionary<string, object?> ToDictionary(ServerServiceLog log) => new()
        {
            [nameof(ServiceId)] = log.ServiceId,
            [nameof(ServiceTimeClocked)] = log.ServiceTimeClocked,
            [nameof(State)] = log.State,
            [nameof(Verbosity)] = log.Verbosity,
            [nameof(ServiceLogUploadTime)] = log.ServiceLogUploadTime.ToString("yyyy-MM-dd HH:mm:ss"),
        };
    }
}
