using AspNetNavigationManager = Microsoft.AspNetCore.Components.NavigationManager;

namespace AlreBex.Web
{
    /// <summary>
    /// The admin's pages (its constants) and the navigation between them.
    /// </summary>
    public class NavigationManager(AspNetNavigationManager navigation) : Configurations.NavigationManager
    {
        public const string BackupMenu = AdminMenu;
        public const string Pair = "/pair";

        public void NavigateTo(string uri) => navigation.NavigateTo(uri);
    }
}
