/*
 * Route path constants for the web pages, used in route attributes, breadcrumbs and redirects.
 */
using System.Runtime.CompilerServices;

namespace AlreBex.Web.Configurations
{
    public class NavigationManager
    {
        public const string Home = "/";
        public const string Login = "/login";
        /// <summary>
        /// Shares the root path with Home, so a crumb or link to ScriptExecution leads to the root
        /// page.
        /// </summary>
        public const string ScriptExecution = "/";
        public const string Dictations = "/dictations";
        public const string Backup = "/backup";
        public const string FolderConfiguration = "/folder-configuration";
        public const string Dictionaries = "/dictionaries";
        public const string Restore = "/restore";
        public const string SearchBackup = "/search-backup";
        public const string SearchFolderConfiguration = "/search-folder";
        public const string StandaloneProxy = "/standalone-dictations";
        public const string StandaloneProxyCallback = "/standalone-dictations-callback";
        public const string AdminMenu = "/admin-menu";
        public const string Workstack = "/workstack";
        public const string WorkstackMenu = "/workstack-menu";
        public const string RemoteProxy = "/remote-proxy";
    }
}
