/*
 * Reads the server log state by running one UNION query over error logs, report texts and service
 * logs through the generic server-logs data layer. It then copies a few result values into a
 * GetLogsResponse. The query runs on a thread-pool thread through Task.Run. Failures are only
 * reported to the UI log, and the caller always gets a response object back.
 */
using AlreBex.Service.Communications;
using AlreBex.Service.Helpers;

namespace AlreBex.Service.Handlers.SystemTracking
{
    public class GetServerLogsCommandHandler : IAlreBexCommandHandler<GetServerLogsCommand, GetLogsResponse>
    {
        /// <summary>
        /// Holds the single query. Its second branch maps each ReportsText row with a non-empty
        /// CreatedUtc into the same columns and marks it IsOutError 1. It pairs each such row with
        /// every ServiceLogs row through CROSS JOIN and applies the same State rule against
        /// CreatedUtc. UNION, not UNION ALL, drops rows that are identical across both branches.
        /// </summary>
        private static class Query
        {
            /// <summary>
            /// In the first branch, every Errorlog row is paired with every ServiceLogs row through
            /// the comma join. Transfert rebuilds a timestamp from ServiceTimeClocked: characters 1
            /// to 4 give the year, 5 to 6 the month and 7 to 8 the day, then two characters each
            /// give hour, minute and second, and one hour is added. Transfert is set only for State
            /// 1 or 2 and is NULL otherwise. AND binds tighter than OR, so the filter always keeps
            /// State 2 rows and keeps State 1 rows only when Transfert is not after DateTime.
            /// IsRemoteError is 0 when DateTime is at or after Transfert and 1 otherwise, including
            /// when Transfert is NULL.
            /// </summary>
            public static string ServerLogs
            => $@"
SELECT 
    U2.id, 
    U2.Number, 
    U2.ThreadId, 
    U2.DateTime, 
    U2.CodeApp, 
    U2.CodeVersion, 
    U2.Verbosity, 
    U2.Comment, 
    U2.[User], 
    U2.Exception, 
    U2.CodeBuildDate, 
    U2.CodeRunningPath, 
    U2.Pid, 
    U2.CallerClassName, 
    U2.CallerMethodName, 
    U2.ThrowerClassName, 
    U2.ThrowerMehodName, 
    U2.StackTrace, 
    U2.CodeErrorLineNo, 
    U2.Errors,
    CAST(0 as int) AS IsOutError, 
    (U2.[User] || ' ' || snd.ServiceTimeClocked) AS UniqueServiceId, 
    CASE WHEN DateTime >= Transfert THEN 0 ELSE 1 END AS IsRemoteError, 
    (U2.CodeApp || ' ' || U2.CodeVersion) AS ServiceVersion, 
    snd.State 
FROM (
    SELECT 
        *, 
        Error || ' ' || Exception AS Errors 
    FROM Errorlog
) U2, (
    SELECT 
        *,
        (
            CASE State 
                WHEN 1 THEN
                    strftime('%Y-%m-%d %H:%M:%S', datetime((substr(ServiceTimeClocked,1,4)||'-'||substr(ServiceTimeClocked,5,2)||'-'||substr(ServiceTimeClocked,7,2)||' '||substr(ServiceTimeClocked,9,2)||':'||substr(ServiceTimeClocked,11,2)||':'||substr(ServiceTimeClocked,13,2)||'.'||substr(ServiceTimeClocked,15,substr(ServiceTimeClocked, 14, length(ServiceTimeClocked)-14+1)) ), '+1 hour'))
                WHEN 2 THEN
                    strftime('%Y-%m-%d %H:%M:%S', datetime((substr(ServiceTimeClocked,1,4)||'-'||substr(ServiceTimeClocked,5,2)||'-'||substr(ServiceTimeClocked,7,2)||' '||substr(ServiceTimeClocked,9,2)||':'||substr(ServiceTimeClocked,11,2)||':'||substr(ServiceTimeClocked,13,2)||'.'||substr(ServiceTimeClocked,15,substr(ServiceTimeClocked, 14, length(ServiceTimeClocked)-14+1)) ), '+1 hour'))
            END
        ) AS Transfert 
    FROM ServiceLogs
) snd 
WHERE 
    snd.State = 2 
    OR snd.State = 1 
    AND Transfert <= DateTime 
UNION 
SELECT 
    rrr.Id AS id, 
    rrr.CreatedUtc AS Number, 
    '' AS ThreadId, 
    rrr.CreatedUtc AS DateTime, 
    '' AS CodeApp, 
    '' AS CodeVersion, 
    snd.Verbosity, 
    ( rrr.CreatedUtc || ' ' || TxtContent ) AS Comment, 
    '' AS [User], 
    '' AS Exception, 
    '' AS CodeBuildDate, 
    '' AS CodeRunningPath, 
    '' AS Pid, 
    '' AS CallerClassName, 
    '' AS CallerMethodName, 
    '' AS ThrowerClassName, 
    '' AS ThrowerMehodName, 
    '' AS StackTrace, 
    '' AS CodeErrorLineNo, 
    rrr.TxtContent AS Errors,
    CAST(1 as int) AS IsOutError, 
    (rrr.[Logon] || ' ' || snd.ServiceTimeClocked) AS UniqueServiceId, 
    CASE WHEN DateTime >= Transfert THEN 0 ELSE 1 END AS IsRemoteError, 
    snd.ServiceId AS ServiceVersion, 
    snd.State 
FROM (
    SELECT 
        * 
    FROM ReportsText where CreatedUtc <> ''
) rrr 
CROSS JOIN( 
	SELECT 
        *, (
			CASE State 
                WHEN 1 THEN strftime('%Y-%m-%d %H:%M:%S', 
				datetime((substr(ServiceTimeClocked,1,4)||'-'
					|| substr(ServiceTimeClocked,5,2)||'-' 
					|| substr(ServiceTimeClocked,7,2)
					|| ' ' 
					|| substr(ServiceTimeClocked,9,2) 
					|| ':' 
					|| substr(ServiceTimeClocked,11,2) 
					|| ':' 
					|| substr(ServiceTimeClocked,13,2) 
					|| '.' 
					|| substr(ServiceTimeClocked,15,substr(ServiceTimeClocked, 14, length(ServiceTimeClocked)-14+1)) 
				), '+1 hour')
			)
			WHEN 2 THEN strftime('%Y-%m-%d %H:%M:%S', 
				datetime((substr(ServiceTimeClocked,1,4)||'-'
					|| substr(ServiceTimeClocked,5,2)||'-' 
					|| substr(ServiceTimeClocked,7,2)
					|| ' ' 
					|| substr(ServiceTimeClocked,9,2) 
					|| ':' 
					|| substr(ServiceTimeClocked,11,2) 
					|| ':' 
					|| substr(ServiceTimeClocked,13,2) 
					|| '.' 
					|| substr(ServiceTimeClocked,15,substr(ServiceTimeClocked, 14, length(ServiceTimeClocked)-14+1)) 
				), '+1 hour')
			) 
		END) AS Transfert 
	FROM ServiceLogs
) snd 
WHERE snd.State = 2 OR snd.State = 1 AND Transfert <= CreatedUtc ";
        }

        public async Task<GetLogsResponse> HandleAsync(GetServerLogsCommand command)
        {
            Console.WriteLine("Handling get server log command...");

            var response = new GetLogsResponse();

            try
            {
                await Task.Run(() =>
                {
                    using var result = SQLiteScriptExecutor.RunSqlWithTransform(DataLayer.GetDataLayerForGenericServerLogsMsSql(), Query.ServerLogs);
                    // The response is recreated inside the task and captured by the outer method,
                    // so a failure after this point returns the partly filled object.
                    response = new GetLogsResponse();

                    // A null DataTable returns the fresh, unfilled response.
                    if (result.DataTable == null)
                    {

                        Console.WriteLine("Result of SQL query DataTable value is null");

                        return; // must not happen
                    }

                    response.ContainsData = result.DataTable.Rows.Count > 0;
                    // ContainsData is true for one or more rows. GetResultValueAs reads named
                    // columns from the result, and Verbosity, ServiceVersion and UniqueServiceId
                    // fall back to empty text when it returns null.
                    response.Verbosity = result.GetResultValueAs<string>("Verbosity") ?? string.Empty;
                    response.ServiceVersion = result.GetResultValueAs<string>("ServiceVersion") ?? string.Empty;
                    response.UniqueServiceId = result.GetResultValueAs<string>("UniqueServiceId") ?? string.Empty;
                    var lastReceivedServiceLogUtc = result.GetResultValueAs<DateTime?>("DateTime");
                    // SpecifyKind only relabels the stored value as UTC without shifting it; a
                    // missing value stays null.
                    response.LastReceivedServiceLogUtc = (lastReceivedServiceLogUtc is null)
                        ? null : DateTime.SpecifyKind(lastReceivedServiceLogUtc.Value, DateTimeKind.Utc);
                    response.State = result.GetResultValueAs<int>("State");
                });
            }
            catch (Exception ex)
            {
                // The exception is not rethrown: only its message goes to LogUiAsync, and
                // execution continues to return the response.
                await ex.Message.LogUiAsync();
            }

            Console.WriteLine("Executed get server log command.");

            return response;
        }
    }
}
