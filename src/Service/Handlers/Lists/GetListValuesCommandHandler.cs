/*
 * Opens one database connection and runs one query per list, each list named after the response
 * property it fills, then joins each list's values with commas.
 */
using AlreBex.Service.Communications;
using AlreBex.Service.Helpers;

namespace AlreBex.Service.Handlers.Lists
{
    /// <summary>
    /// The value lists the pairing page offers, each read from ListValues and joined with commas.
    /// </summary>
    public class GetListValuesCommandHandler : IAlreBexCommandHandler<GetListValuesRequest, GetListValuesResponse>
    {
        /// <summary>
        /// The blocking database work runs on the thread pool; the connection is disposed when the
        /// lambda ends.
        /// </summary>
        public Task<GetListValuesResponse> HandleAsync(GetListValuesRequest command) => Task.Run(() =>
        {
            using var connection = DataLayer.GetDataLayerMsSql().OpenConnection();
            string? List(string name)
            {
                // The list name is bound as a parameter, and values come sorted by SortOrder, then
                // by Value.
                var values = connection.QueryScalars<string>("SELECT Value FROM ListValues WHERE ListName = ? ORDER BY SortOrder, Value", name);
                // No rows give null rather than an empty string; "A" and "B" give "A,B".
                return values.Count == 0 ? null : string.Join(",", values);
            }

            return new GetListValuesResponse
            {
                Priority = List(nameof(GetListValuesResponse.Priority)),
                VarPriority = List(nameof(GetListValuesResponse.VarPriority)),
                Script = List(nameof(GetListValuesResponse.Script)),
                CmsType = List(nameof(GetListValuesResponse.CmsType)),
                CodeAction = List(nameof(GetListValuesResponse.CodeAction)),
                DictationType = List(nameof(GetListValuesResponse.DictationType)),
            };
        });
    }
}
