/*
 * Answers a dictation data-list request by assembling SQL text and running it against the MS SQL
 * data layer. HandleAsync reads the request parameters with fallbacks, rejects blank ones, and
 * chooses a query template and a table sub-query from the two order keys. It then fills the
 * template's @ tokens with clauses built here and binds four common values as named parameters.
 * The DataTable that RunSqlWithTransform returns is flattened into column names plus one string
 * dictionary per row. Every piece is placed through string Replace calls, so token names in the
 * SQL and in those calls must match exactly.
 */
using SQLite;
using System.Data;
using AlreBex.Service.Communications;
using AlreBex.Service.Helpers;
using AlreBex.Service.Processes;
using static AlreBex.Service.Helpers.SQLiteScriptExecutor;

namespace AlreBex.Service.Handlers.Ed
{
    public class GetDictationDatalistCommandHandler : IAlreBexCommandHandler<GetDictationDataListRequest, GetDictationDataListResponse>
    {
        private static class Query
        {
            public static string GetDictationDataListOrderClauses(
            string orderTestDictationBodyName,
            string orderTestDictationPriName,
            string orderTestDictationIdName,
            string orderTestDictationNumDicName,
            string orderTestJobReportBodyName,
            string orderTestJobReportPriName,
            string orderTestJobReportIdName,
            string orderTestJobReportNumDicName,
            string orderDictationReportCreatedUtcName,
            string orderJobReportCreatedUtcName)
            => $@"
CASE 
    WHEN UPPER('@order@') = '{orderDictationReportCreatedUtcName}' THEN
        Unified.CreatedUTC
    WHEN UPPER('@order@') = '{orderTestDictationIdName}' THEN
        Unified.IdList
    WHEN UPPER('@order@') = '{orderTestDictationNumDicName}' THEN
        Unified.DictationNumber
    WHEN UPPER('@order@') = '{orderTestDictationBodyName}' THEN
        Unified.Body
    WHEN UPPER('@order@') = '{orderTestDictationPriName}' THEN
        Unified.Priority
    WHEN UPPER('@order@') = '{orderJobReportCreatedUtcName}' THEN
        Unified.CreatedUTC
    WHEN UPPER('@order@') = '{orderTestJobReportIdName}' THEN
        Unified.IdList
    WHEN UPPER('@order@') = '{orderTestJobReportNumDicName}' THEN
        Unified.DictationNumber
    WHEN UPPER('@order@') = '{orderTestJobReportBodyName}' THEN
        Unified.Body
    WHEN UPPER('@order@') = '{orderTestJobReportPriName}' THEN
        Unified.Priority
END DESC";

            public static string SEE_GetDictationWorkstackReportSendingListSubQueryUnion
                => @"
SELECT 
    NULL AS JobTitle, 
    U7.CreatedBy, 
    U7.CreatedUTC, 
    U7.CreatedUTC AS EKranDictationCreatedUTC, 
    NULL AS DictationCreatedUTC, 
    NULL AS DetailsEditedUTC, 
    NULL AS DetailsEditedBy, 
    U7.DictationId, 
    0 AS Duplicate, 
    0 AS Edited, 
    NULL AS Errors, 
    WariId AS IdList, 
    U7.Id AS IdDic, 
    NULL AS ImportErrors, 
    NULL AS ImportStatus, 
    NULL AS JobId, 
    U7.ModifiedUTC, 
    NULL AS ModifiedBy, 
    U7.Duration AS DictationDuration, 
    NULL AS InstructionFilename, 
    NULL AS InstructionDuration, 
    'Unable to load request' AS Body, 
    CAST(0 as int) AS BodyWasModified, 
    CASE
        WHEN U7.CMS_SendState = 'Draft' THEN 'Draft'
        WHEN U7.CMS_SendState = 'Sent'  THEN 'Sent'
        WHEN U7.CMS_SendState = 'Sending' THEN 'Sending'
        WHEN U7.CMS_SendState = 'Error' THEN 'Error'
        ELSE ''
    END AS SendState,
    2 AS Priority, 
    CASE
        WHEN U7.CMS_SendState = 'Draft' THEN 4
        WHEN U7.CMS_SendState = 'Sent'  THEN 4
        WHEN U7.CMS_SendState = 'Sending'  THEN 4
        WHEN U7.CMS_SendState = 'Error' THEN 1
        ELSE 0
    END AS Status,
    Wariancja AS IdentValue,
    NULL AS SelectorField,
    NULL AS SelectorValue,
    Pesel AS SourceSelector,
    NULL AS ReportGuid,
    NULL AS ReportVersion,
    NULL AS Template,
    '' AS Reports,
    NULL AS SentUTC,
    NULL AS CancelledUTC,
    U5.BirthDate AS BirthDate
FROM (SELECT * FROM WorkList7 WHERE NULLIF(CMS_SendState, '') IS NOT NULL AND WorkFlowState = @WorkFlowState) U7 
LEFT OUTER JOIN WorkList3 U3 ON U3.Id = U7.Id 
LEFT OUTER JOIN Users U ON U7.CreatedBy = U.Logon 
LEFT OUTER JOIN Patients U5 ON U7.CenId = U5.CenId 
WHERE @Where U7.SiteId = @siteIdValue AND (U7.CMS_SendState LIKE 'Sen%' OR U7.CMS_SendState LIKE 'Dra%' OR U7.CMS_SendState LIKE 'Err%')";

            /// <summary>
            /// Groups WorkStackEntered WorkList rows that have a send state by a key made of
            /// performer, creator, site title and topic creation time to the second. wlCount counts
            /// the rows per key, wlLine carries the latest created and modified times, and the two
            /// join on that key. Body reads FirstName LastName/count, so a key with three rows ends
            /// in /3. Creators whose logon is mt in any letter case, or who are flagged IsMtUser,
            /// are left out.
            /// </summary>
            public static string SEE_GetDictationWorkstackReportSendingListSubQuery
                => @"
SELECT 
    NULL AS JobTitle, 
    U7.CreatedBy, 
    U7.CreatedUTC, 
    NULL AS DictationCreatedUTC, 
    NULL AS DetailsEditedUTC, 
    NULL AS DetailsEditedBy, 
    U7.DictationId, 
    0 AS Duplicate, 
    0 AS Edited, 
    NULL AS Errors, 
    CAST(wlCount AS nvarchar(4)) AS IdList, 
    CAST(wlCount AS nvarchar(4)) AS IdDic, 
    NULL AS ImportErrors, 
    NULL AS ImportStatus, 
    NULL AS JobId, 
    U7.ModifiedUTC, 
    NULL AS ModifiedBy, 
    U7.Duration AS DictationDuration, 
    NULL AS InstructionFilename, 
    NULL AS InstructionDuration, 
    CAST (wlCount AS nvarchar(4)) AS Wariation, 
    CAST (wlCount AS nvarchar(4)) AS ApplicationData, 
    U.FirstName || ' ' || U.LastName || '/' || CAST(wlCount AS nvarchar(4)) AS Body, 
    CAST(0 as int) AS BodyWasModified, 
    CASE
        WHEN CMS_SendState = 'Draft' THEN 'Draft'
        WHEN CMS_SendState = 'Sent'  THEN 'Sent'
        WHEN CMS_SendState = 'Sending' THEN 'Sending'
        WHEN CMS_SendState = 'Error' THEN 'Error'
        ELSE ''
    END AS SendState, 
    2 AS Priority, 
    CASE
        WHEN CMS_SendState = 'Draft' THEN 4
        WHEN CMS_SendState = 'Sent'  THEN 4
        WHEN CMS_SendState = 'Sending'  THEN 4
        WHEN CMS_SendState = 'Error' THEN 1
        ELSE 0
    END AS Status, 
    CAST (wlCount AS nvarchar(4)) AS IdentValue, 
    NULL AS SelectorField, 
    NULL AS SelectorValue, 
    CAST (wlCount AS nvarchar(4)) AS SourceSelector, 
    NULL AS ReportGuid, 
    NULL AS ReportVersion, 
    NULL AS Template, 
    '' AS Reports,
    NULL AS SentUTC,
    NULL AS CancelledUTC,
    '1920-11-08' AS BirthDate
FROM 
(
    WITH wlCount AS (
        SELECT Count(*) AS wlCount,
               W.PerformedBy || '__' || W.CreatedBy || '__' || S.Title || '__' || strftime('%Y-%m-%d %H:%M:%S', datetime(DT.CreatedUtc, 'localtime')) AS wlKey
        FROM WorkList W
        LEFT OUTER JOIN DictationTopics DT ON (W.DictationTopicId = DT.Id)
        LEFT OUTER JOIN Sites S ON W.SiteId = S.Id
        WHERE W.WorkFlowState = 'WorkStackEntered'
          AND NULLIF(W.CMS_SendState, '') IS NOT NULL
        GROUP BY W.PerformedBy, W.CreatedBy, S.Title, strftime('%Y-%m-%d %H:%M:%S', datetime(DT.CreatedUtc, 'localtime'))
    ), wlLine AS (
        SELECT MAX(W.CreatedUTC) AS LastCreatedUTC,
               MAX(W.ModifiedUTC) AS LastModifedUTC,
               W.PerformedBy || '__' || CreatedBy || '__' || S.Title || '__' || strftime('%Y-%m-%d %H:%M:%S', datetime(DT.CreatedUtc, 'localtime')) AS wlKey,
               W.CreatedBy,
               W.DictationId,
               W.Duration,
               W.CMS_SendState
        FROM WorkList W
        LEFT OUTER JOIN DictationTopics DT ON (W.DictationTopicId = DT.Id)
        LEFT OUTER JOIN Sites S ON W.SiteId = S.Id
        WHERE W.WorkFlowState = 'WorkStackEntered'
          AND NULLIF(W.CMS_SendState, '') IS NOT NULL
        GROUP BY W.PerformedBy, CreatedBy, S.Title, strftime('%Y-%m-%d %H:%M:%S', datetime(DT.CreatedUtc, 'localtime'))
    )
    SELECT L.CreatedBy,
           L.DictationId,
           L.LastCreatedUTC AS CreatedUTC,
           L.LastModifedUTC AS ModifiedUTC,
           L.Duration AS Duration,
           L.CMS_SendState AS CMS_SendState,
           wlCount AS wlCount
    FROM wlCount C
    INNER JOIN wlLine L ON C.wlKey = L.wlKey
) AS U7
LEFT OUTER JOIN Users U ON U7.CreatedBy = U.Logon 
WHERE 
    @Where 
    (
        U7.CMS_SendState LIKE 'Sen%' OR
        U7.CMS_SendState LIKE 'Dra%' OR 
        U7.CMS_SendState LIKE 'Err%'
    ) 
    AND 
    (
        U7.CreatedBy NOT IN (
            SELECT DISTINCT Logon 
            FROM Users 
            WHERE (LOWER(Logon) = 'mt' OR IsMtUser = 1)
        )
    ) 
GROUP BY 
    U7.CreatedBy, 
    U7.CreatedUTC, 
    U7.DictationId, 
    U7.ModifiedUTC, 
    U7.Duration, 
    U7.CMS_SendState, 
    wlCount, 
    U.FirstName, 
    U.LastName 
ORDER BY U7.CreatedUTC DESC";

            public static string SEE_GetDictationWorkstackReportSendingList2
                  => @"
SELECT * 
FROM (
	SELECT 
        * 
	FROM (
		@Table 
	) U13 
	WHERE @SdFilter @SdTypeFilter @SdStatusFilter 1 = 1
) U14
@viewCriteria;

SELECT COUNT(*) AS NumberOfRecords
FROM (
    @Table
) U15
WHERE (@SdFilter @SdTypeFilter @SdStatusFilter 1 = 1);";

            public static string GetDictationWdlTest
                  => @"
SELECT
    NULL AS IdList, 
    U13.WorkListedDictationDataForSee AS IdDic,
    0 AS Priority, 
    U13.Id AS ApplicationData, 
    U13.WorkListedVariationForSee AS IdentVariation, 
    U13.WorkListedSourceForSee AS SourceSelector, 
    U13.WorkListedDataIdForSee AS IdentSelector, 
    U13.WorkListedStateForSee as WorkFlowState, 
    '00000000-0000-0000-0000-000000000000' AS DictationId, 
    '0001-01-01' AS BirthDate, 
    U2.Title AS SiteName, 
    NULL AS AuthorUserLogon, 
    U13.ModifiedByForSee AS ModifiedBy, 
    U13.CreatedUTC, 
    NULL AS DictationCreatedUTC, 
    NULL AS DetailsEditedUTC, 
    NULL AS DetailsEditedBy, 
    U13.CreatedByForSee AS CreatedBy, 
    0 AS Duplicate, 
    0 AS Edited, 
    U13.WorkListedJobId AS JobId, 
    U13.ModifiedUTC, 
    NULL AS Errors, 
    NULL AS ImportErrors, 
    NULL AS ImportStatus, 
    U13.WorkListedSourceForSee AS SourceSelectorDescription, 
    U13.WorkListedVariationForSee AS SelectorValue, 
    U6.Title AS SelectorField, 
    NULL AS ReportGuid, 
    NULL AS ReportVersion, 
    '<data>
   <element>
      <mpElement id=""notSetv"" type=""Text"">
         <prop name=""text"">Task WDL</prop>
         <prop name=""x"">0</prop>
         <prop name=""y"">0</prop>
         <prop name=""width"">538</prop>
         <prop name=""height"">790</prop>
         <prop name=""fontSize"">12</prop>
         <prop name=""mask"" />
      </mpElement>
   </element>
</data>' AS Template,
    '' AS Reports,
    U13.WorkListedSourceForSee AS IdentValue,
    'Unable to load request' AS Body,
    CAST(0 as int) AS BodyWasModified,
    1901 AS Status,
    U13.WorkListedModifiedByForSee AS ModifiedBy,
    NULL AS SelectorOrder,
    NULL AS OrphanReason,
    NULL AS Parent,
    NULL AS ParentType,
    NULL AS Child,
    NULL AS SentUTC,
    NULL AS CancelledUTC,
    NULL AS JobTitle,
    U13.WorkListedCreatedByForSee AS CreatedBy,
    NULL AS Wariation,
    Id AS DictationId,
    NULL AS SourceSelector,
    NULL AS IdentValue,
    NULL AS Priority,  
    NULL AS IdentTask, 
    NULL AS Undeliverable
FROM BAD_SERVICE U13
WHERE @Where U13.WorkListedJobId = @JobId 
ORDER BY U13.WorkListedSourceForSee";
        }

        /// <summary>
        /// An empty Parameters dictionary returns an empty response without touching the database.
        /// </summary>
        public async Task<GetDictationDataListResponse> HandleAsync(GetDictationDataListRequest inputCommand)
        {
            if (inputCommand.Parameters.Count == 0)
            {
                // Misconfiguration, shouldn't happen
                return new GetDictationDataListResponse();
            }
            // Extract parameters
            string dictationOrderBy = GetDictationDataListStringFromCommandParameter(inputCommand, GetDictationDataListRequest.DictationOrderKey) ?? GetDictationDataListRequest.OrderTestDictationIdName;
            // The job order decides the template below: only OrderJobReportCreatedUtcName selects
            // the list-and-count template.
            string jobOrderBy = GetDictationDataListStringFromCommandParameter(inputCommand, GetDictationDataListRequest.JobOrderKey) ?? GetDictationDataListRequest.OrderTestJobReportIdName;
            // A missing key falls back to a default value. The quoted text '' for site, operator
            // and entry type, and '1' in quotes for status, act as markers that mean no filter
            // when the filters are built below.
            string jobId = GetDictationDataListStringFromCommandParameter(inputCommand, GetDictationDataListRequest.JobIdKey) ?? "1";
            string workFlowState = GetDictationDataListStringFromCommandParameter(inputCommand, GetDictationDataListRequest.WorkFlowStateKey) ?? "WorkStackEntered";
            string siteFilter = GetDictationDataListStringFromCommandParameter(inputCommand, GetDictationDataListRequest.SiteIdKey) ?? "''";
            string operatorFilter = GetDictationDataListStringFromCommandParameter(inputCommand, GetDictationDataListRequest.OperatorIdKey) ?? "''";
            string entryTypeFilter = GetDictationDataListStringFromCommandParameter(inputCommand, GetDictationDataListRequest.EntryTypeKey) ?? "''";

            string statusFilterValue = UnescapeSqliteWildcards(GetDictationDataListStringFromCommandParameter(inputCommand, GetDictationDataListRequest.StatusFilterKey) ?? "'1'");
            string withWorkList3 = GetDictationDataListStringFromCommandParameter(inputCommand, GetDictationDataListRequest.WorkList3Key) ?? "1";
            // Unlike the lines above, this uses the dictionary indexer, so ViewCriteriaKey must be
            // present or a KeyNotFoundException is thrown; the ?? only covers a stored null.
            string viewCriteria = inputCommand.Parameters[GetDictationDataListRequest.ViewCriteriaKey] ?? "";

            // operatorFilter and withWorkList3 are not part of this check.
            if (string.IsNullOrWhiteSpace(dictationOrderBy)
                || string.IsNullOrWhiteSpace(jobOrderBy)
                || string.IsNullOrWhiteSpace(jobId)
                || string.IsNullOrWhiteSpace(workFlowState)
                || string.IsNullOrWhiteSpace(siteFilter)
                || string.IsNullOrWhiteSpace(entryTypeFilter)
                || string.IsNullOrWhiteSpace(statusFilterValue))
            {
                throw new InvalidOperationException($"One of the parameters are wrong or empty: DictationOrderBy='{dictationOrderBy}', JobOrderBy='{jobOrderBy}', JobId='{jobId}', WorkFlowState='{workFlowState}', SiteId='{siteFilter}', EntryType='{entryTypeFilter}', Status='{statusFilterValue}'");
            }

            // The order term is built from the request's fixed name constants, not from the
            // caller's values.
            string orderValue = Query.GetDictationDataListOrderClauses(
                GetDictationDataListRequest.OrderTestDictationBodyName,
                GetDictationDataListRequest.OrderTestDictationPriName,
                GetDictationDataListRequest.OrderTestDictationIdName,
                GetDictationDataListRequest.OrderTestDictationNumDicName,
                GetDictationDataListRequest.OrderTestJobReportBodyName,
                GetDictationDataListRequest.OrderTestJobReportPriName,
                GetDictationDataListRequest.OrderTestJobReportIdName,
                GetDictationDataListRequest.OrderTestJobReportNumDicName,
                GetDictationDataListRequest.OrderDictationReportCreatedUtcName,
                GetDictationDataListRequest.OrderJobReportCreatedUtcName);

            // Build SQL dynamically
            string queryTemplate = (jobOrderBy == GetDictationDataListRequest.OrderJobReportCreatedUtcName)
                ? Query.SEE_GetDictationWorkstackReportSendingList2
                : Query.GetDictationWdlTest;

            // When the job order is OrderJobReportCreatedUtcName, the dictation order picks the
            // built-in sub-query: the created-UTC order takes the grouped query, and any other
            // order takes the WorkList7 query. Otherwise the caller's TableSubQueryKey text is
            // used, and that key must be present for the indexer. The next step keeps the text as
            // it is when it is exactly the WorkList7 query. Otherwise it puts UNION before each
            // copy of that query found inside it, so a caller text of A followed by that query
            // becomes A, UNION, then the query.
            string tableSubQuery = (jobOrderBy == GetDictationDataListRequest.OrderJobReportCreatedUtcName)
                ? dictationOrderBy == GetDictationDataListRequest.OrderDictationReportCreatedUtcName
                    ? Query.SEE_GetDictationWorkstackReportSendingListSubQuery
                    : Query.SEE_GetDictationWorkstackReportSendingListSubQueryUnion
                : inputCommand.Parameters[GetDictationDataListRequest.TableSubQueryKey]!;

            // The union sub-query is joined with UNION to a query that it follows, never alone.
            tableSubQuery = tableSubQuery == Query.SEE_GetDictationWorkstackReportSendingListSubQueryUnion ? tableSubQuery : tableSubQuery.Replace(Query.SEE_GetDictationWorkstackReportSendingListSubQueryUnion, @$"
UNION
{Query.SEE_GetDictationWorkstackReportSendingListSubQueryUnion}");

            (string orderClause, string whereClause) = CreateOrderAndWhereClausesForInitialQuery(DataLayer.GetDataLayerMsSql(), viewCriteria, orderValue);
            // A withWorkList3 value of 1 gives an empty clause; any other value restricts rows to
            // ids present in WorkList3. In the Replace chain below, the first step splices the
            // sub-query in at @Table, so the later steps, @Where included, also reach tokens
            // inside the sub-query. Site and entry-type values have their single quotes doubled,
            // so site 7 becomes U2.Id LIKE '7' AND. The four common values are bound as parameters
            // with their surrounding quotes trimmed, so 'WorkStackEntered' binds as
            // WorkStackEntered.
            string withWorkList3Query = (withWorkList3 == "1") ? "" : @"AND W.Id IN (SELECT DISTINCT Id FROM WorkList3)";


            // Replace placeholders in the main query
            string query = queryTemplate
                .Replace("@Table", tableSubQuery)
                .Replace("@viewCriteria", orderClause)
                .Replace("@OrderBy", dictationOrderBy)
                .Replace("@Where", whereClause)
                .Replace("@WorkList3", withWorkList3Query)
                .Replace("@SdFilter", (siteFilter != "''") ? $" U2.Id LIKE '{siteFilter.Replace("'", "''")}' AND" : "")
                .Replace("@SdTypeFilter", (entryTypeFilter != "''") ? $"EntryType LIKE '{entryTypeFilter.Replace("'", "''")}' AND" : "")
                .Replace("@SdStatusFilter", (statusFilterValue != "'1'") ? $"Status IN {statusFilterValue.Replace("'", "''")} AND" : "");

            // Common values go to the query as parameters, their SQL quotes dropped
            var parameters = new Dictionary<string, string>
            {
                ["@WorkFlowState"] = workFlowState.Trim('\''),
                ["@siteIdValue"] = siteFilter.Trim('\''),
                ["@operatorIdValue"] = operatorFilter.Trim('\''),
                ["@JobId"] = jobId.Trim('\''),
            };

            // Prepare the response
            var response = new GetDictationDataListResponse();

            // Only SQLiteException is logged here before it is rethrown; any other exception
            // leaves without logging. The using statement disposes the result when the block ends.
            try
            {
                // Execute SQL with result transformation
                using var result = RunSqlWithTransform(DataLayer.GetDataLayerMsSql(), query, parameters);
                // A null DataTable leaves the response with its default members.
                if (result.DataTable != null)
                {
                    // Column names keep the DataTable's column order, and the row dictionaries use
                    // the same order.
                    response.DataListColumns = result.DataTable.Columns.Cast<DataColumn>()
                        .Select(c => c.ColumnName).ToArray();

                    // Each row becomes a column-to-text dictionary. A database NULL arrives as
                    // DBNull, whose ToString is an empty string, so a null value reads as empty
                    // text.
                    response.Results = result.DataTable!.Rows.Cast<DataRow>().Select(row =>
                        result.DataTable.Columns.Cast<DataColumn>().ToDictionary(
                            col => col.ColumnName,
                            col => row[col]?.ToString()
                        )
                    ).ToArray();
                }
            }
            catch (SQLiteException ex)
            {
                // Handle SQL exceptions and log detailed information
                Console.WriteLine($"SQLiteException: {ex.Message}");
                Console.WriteLine($"StackTrace: {ex.StackTrace}");
                // Throw the exception again to propagate it if needed
                throw;
            }

            // The response is returned even when no rows matched; Results is then an empty array.
            return response;
        }
    }
}
