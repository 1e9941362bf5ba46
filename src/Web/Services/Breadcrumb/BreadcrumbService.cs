/*
 * Holds the current breadcrumb trail and tells subscribers through OnChange whenever the trail is
 * replaced. Each Set method builds a new list from one head crumb followed by the four shared
 * crumbs in _partialItems: folder configuration, backup, dictations and script execution.
 */
using AlreBex.Web.Configurations;

namespace AlreBex.Web.Services.Breadcrumb
{
    public partial class BreadcrumbService
    {
        public event Action<List<BreadcrumbItem>>? OnChange;

        private List<BreadcrumbItem> _breadcrumbs = new();
        public IReadOnlyList<BreadcrumbItem> Breadcrumbs => _breadcrumbs;

        public void SetBreadcrumbs(List<BreadcrumbItem> breadcrumbs)
        {
            // The list is stored as given and Breadcrumbs exposes it directly, so later changes a
            // caller makes to that list show through. OnChange receives the same list.
            _breadcrumbs = breadcrumbs;
            OnChange?.Invoke(breadcrumbs);
        }

        /// <summary>
        /// Shared by every trail, in this order, after the head crumb.
        /// </summary>
        private static BreadcrumbItem[] _partialItems = [
            new () 
            { 
                Text = PageConfig.FolderConfiguration.PageTitle, 
                Url = NavigationManager.FolderConfiguration, 
                Icon = PageConfig.FolderConfiguration.Icon 
            },
            new () 
            { 
                Text = PageConfig.Backup.PageTitle, 
                Url = NavigationManager.Backup, 
                Icon = PageConfig.Backup.Icon 
            },
            new () 
            { 
                Text = PageConfig.Dictations.PageTitle, 
                Url = NavigationManager.Dictations, 
                Icon = PageConfig.Dictations.Icon 
            },
            new () 
            { 
                Text = PageConfig.ScriptExecution.PageTitle, 
                Url = NavigationManager.ScriptExecution, 
                Icon = PageConfig.ScriptExecution.Icon 
            }
        ];

        // The admin menu's crumb redraws the trail it heads.
        private void AdminMenuRefresh() => SetTrunkBreadcrumb();

        public void SetTrunkBreadcrumb()
        {
            // The admin crumb carries an Action instead of a Url: AdminMenuRefresh calls this
            // method again, which rebuilds the trail and raises OnChange.
            SetBreadcrumbs(
            [
                new () { Text = PageConfig.AdminMenu.PageTitle, Action = AdminMenuRefresh, Icon = PageConfig.AdminMenu.Icon },
                .. _partialItems
            ]);
        }

        /// <summary>
        /// This must be a copy and not a semantic duplicate
        /// </summary>
        public void SetLeafBreadcrumb()
        {
            SetBreadcrumbs(
            [
                new () 
                { 
                    // The workstack head crumb links to WorkstackMenu.
                    Text = PageConfig.Workstack.PageTitle, 
                    Url = NavigationManager.WorkstackMenu, 
                    Icon = PageConfig.Workstack.Icon
                },
                .. _partialItems
            ]);
        }

        public void SetTransparentTrunkBreadcrumb()
        {
            // The head is a Home crumb with neither Url nor Action.
            SetBreadcrumbs(
            [
                new () { Text = PageConfig.Home.PageTitle, Icon = PageConfig.Home.Icon },
                .. _partialItems
            ]);
        }

        /// <summary>
        /// This must be a copy and not a semantic duplicate
        /// </summary>
        public void SetTransparentLeafBreadcrumb()
        {
            // Builds a trail with the same items as SetTransparentTrunkBreadcrumb, in a new list.
            SetBreadcrumbs(
            [
                new () { Text = PageConfig.Home.PageTitle, Icon = PageConfig.Home.Icon },
                .. _partialItems
            ]);
        }
    }
}
