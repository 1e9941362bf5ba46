/*
 * One link of the breadcrumb trail: Url gives its href, Action its click handler, and either may
 * be null.
 */
namespace AlreBex.Web.Services.Breadcrumb
{
    public class BreadcrumbItem
    {
        public string Text { get; set; } = string.Empty;
        public string? Url { get; set; }
        public string? Icon { get; set; }
        public Action? Action { get; set; }
    }
}
