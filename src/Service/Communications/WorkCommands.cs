/*
 * Message types of the work side: the lengths of a recording, a refresh notice, the value lists
 * with their comma-joined response, and the data list request with its parameter keys and order
 * names. The data list response gives its columns and one dictionary per row.
 */
namespace AlreBex.Service.Communications
{
    /// <summary>
    /// A recording made on a recorder: its dictation and instruction lengths in seconds.
    /// </summary>
    public record RecordingToken(int DictationDuration, int InstructionDuration) : Command;

    /// <summary>
    /// The message is empty unless given.
    /// </summary>
    public record WorkstackRefreshToken(string Message = "") : Command;

    public record GetListValuesRequest : Command;

    /// <summary>
    /// Each list is comma-separated.
    /// </summary>
    public class GetListValuesResponse
    {
        public string? Priority { get; set; }
        public string? VarPriority { get; set; }
        public string? Script { get; set; }
        public string? CmsType { get; set; }
        public string? CodeAction { get; set; }
        public string? DictationType { get; set; }
    }

    public record GetDictationDataListRequest : Command
    {
        /// <summary>
        /// Keys looked up in the request's Parameters, as
        /// GetDictationDataListStringFromCommandParameter does.
        /// </summary>
        public const string DictationOrderKey = "DictationOrder";
        public const string JobOrderKey = "JobOrder";
        public const string JobIdKey = "JobId";
        public const string WorkFlowStateKey = "WorkFlowState";
        public const string SiteIdKey = "SiteId";
        public const string OperatorIdKey = "OperatorId";
        public const string EntryTypeKey = "EntryType";
        public const string StatusFilterKey = "StatusFilter";
        public const string WorkList3Key = "WorkList3";
        public const string ViewCriteriaKey = "ViewCriteria";
        public const string TableSubQueryKey = "TableSubQuery";

        public const string OrderTestDictationBodyName = "DICTATIONBODY";
        public const string OrderTestDictationPriName = "DICTATIONPRIORITY";
        public const string OrderTestDictationIdName = "DICTATIONID";
        public const string OrderTestDictationNumDicName = "DICTATIONNUMBER";
        public const string OrderTestJobReportBodyName = "JOBREPORTBODY";
        public const string OrderTestJobReportPriName = "JOBREPORTPRIORITY";
        public const string OrderTestJobReportIdName = "JOBREPORTID";
        public const string OrderTestJobReportNumDicName = "JOBREPORTNUMBER";
        public const string OrderDictationReportCreatedUtcName = "DICTATIONCREATEDUTC";
        public const string OrderJobReportCreatedUtcName = "JOBREPORTCREATEDUTC";
    }

    public class GetDictationDataListResponse
    {
        public string[] DataListColumns { get; set; } = [];
        /// <summary>
        /// One dictionary per row, keyed by the names in DataListColumns; a value may be null.
        /// </summary>
        public Dictionary<string, string?>[] Results { get; set; } = [];
    }
}
