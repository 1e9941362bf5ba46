/*
 * Gives each admin page a fixed title and icon as shared read-only records, so every screen takes
 * the same pair from one place.
 */
namespace AlreBex.Web.Configurations
{
    /// <summary>
    /// The title and icon of each page of the admin.
    /// </summary>
    public static class PageConfig
    {
        /// <summary>
        /// Icon holds Font Awesome class names such as "fas fa-home", meant for an element's class
        /// attribute.
        /// </summary>
        public record Page(string PageTitle, string Icon);

        public static readonly Page Home = new("Home", "fas fa-home");
        public static readonly Page AdminMenu = new("Administration", "fas fa-screwdriver-wrench");
        public static readonly Page Workstack = new("Workstack", "fas fa-list-check");
        public static readonly Page FolderConfiguration = new("Folder configuration", "fas fa-folder-gear");
        public static readonly Page Backup = new("Backup", "fas fa-database");
        public static readonly Page Dictations = new("Dictations", "fas fa-microphone");
        public static readonly Page ScriptExecution = new("Script execution", "fas fa-terminal");
    }
}
