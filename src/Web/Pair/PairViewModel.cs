/*
 * Loads the list values for the pair page and exposes them as arrays. Each list property splits
 * one comma-separated field of RecordsCollection and is recomputed on every read. The constructor
 * starts LoadRecordsAsync without awaiting it, so the lists are empty until the response arrives.
 */
using System;
using System.Collections.Generic;
using AlreBex.Web.Services.Client;
using AlreBex.Web.Services.Navigation;
using AlreBex.Service.Communications;

namespace AlreBex.Web.Pair
{
    public class PairViewModel : ViewModelBase
    {
        #region Model fields and properties

        public GetListValuesResponse RecordsCollection { get; set; } = new();

        /// <summary>
        /// Shared by every split; only the comma separates entries.
        /// </summary>
        public readonly char[] splitSeparator = new char[] { ',' };


        public string[] IndicatorList
        {
            get
            {
                // Null or empty text gives an empty array. Otherwise blank entries are dropped, so
                // a,,b, splits to a and b.
                return string.IsNullOrEmpty(RecordsCollection.Priority)
                            ? Array.Empty<string>()
                            : RecordsCollection.Priority!.Split(splitSeparator, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        public string? IndicatorDefault { get; set; } = null;

        public string[] TransferPriorityList
        {
            get
            {
                return string.IsNullOrEmpty(RecordsCollection.VarPriority)
                            ? Array.Empty<string>()
                            : RecordsCollection.VarPriority!.Split(splitSeparator, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        public string? TransferPriorityDefault { get; set; } = null;

        public string[] ScriptList
        {
            get
            {
                return string.IsNullOrEmpty(RecordsCollection.Script)
                            ? Array.Empty<string>()
                            : RecordsCollection.Script!.Split(splitSeparator, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        public string? ScriptDefault { get; set; } = null;

        public string[] EntryTypeList
        {
            get
            {
                return string.IsNullOrEmpty(RecordsCollection.CmsType)
                            ? Array.Empty<string>()
                            : RecordsCollection.CmsType!.Split(splitSeparator, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        public string? EntryTypeDefault { get; set; } = null;

        public string[] ActionCodeList
        {
            get
            {
                // Trailing commas are trimmed and EMPTY_ENTRY is appended as the last entry, so
                // X,Y, gives X, Y and EMPTY_ENTRY. When the source is null or empty, nothing is
                // appended and the list is empty.
                return string.IsNullOrEmpty(RecordsCollection.CodeAction)
                            ? Array.Empty<string>()
                            : (RecordsCollection.CodeAction!.TrimEnd(splitSeparator) + string.Format(",{0}", EMPTY_ENTRY))
                                .Split(splitSeparator, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        public string? ActionCodeDefault { get; set; } = null;

        public string[] RequestProcedureList
        {
            get
            {
                // Built the same way from DictationType, so this list also ends with EMPTY_ENTRY.
                return string.IsNullOrEmpty(RecordsCollection.DictationType)
                            ? Array.Empty<string>()
                            : (RecordsCollection.DictationType!.TrimEnd(splitSeparator) + string.Format(",{0}", EMPTY_ENTRY))
                                .Split(splitSeparator, StringSplitOptions.RemoveEmptyEntries);
            }
        }
        public string? RequestProcedureDefault { get; set; } = null;

        #endregion

        public PairViewModel(NavigationManager navigationManager, ApiClient apiClient) : base(navigationManager, apiClient)
        {
            _ = LoadRecordsAsync();
        }
        public override async Task LoadRecordsAsync()
        {
            try
            {
                var request = new GetListValuesRequest();
                // On success the response replaces RecordsCollection and becomes the single
                // record.
                var response = await apiClient.PostAsync<GetListValuesResponse>(request);
                RecordsCollection = response;
                SetRecords(new List<GetListValuesResponse>() { response });

            }
            catch (Exception ex)
            {
                // On failure HandleHttpExceptionAsync gets the exception and the records list is
                // emptied. RecordsCollection keeps its earlier value, which is the initial new
                // instance if no load has succeeded yet.
                await HandleHttpExceptionAsync(ex);
                SetRecords(new List<GetListValuesResponse>());
            }


        }
    }
}
