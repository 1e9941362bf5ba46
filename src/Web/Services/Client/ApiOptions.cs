/*
 * Holds the base URL of an API, empty until it is configured.
 */
namespace AlreBex.Web.Services.Client
{
    public class ApiOptions
    {
        public string BaseUrl { get; set; } = string.Empty;
    }
}
