/*
 * Code-behind for BackupView: it injects the view model and page dispatcher, keeps the component
 * alive on disconnect, and maps Escape to the backup menu.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using AlreBex.Web.Services.Navigation;
using static Microsoft.AspNetCore.Components.Web.RenderMode;

namespace AlreBex.Web.Backup;

public partial class BackupView() : DisposableComponent
{
    [Inject]
    public required BackupViewModel ViewModel { get; set; }

    [Inject]
    private PageDispatcher Nav { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        DisposeWhenDisconnected = false;
    }

    void HandleKeyDown(KeyboardEventArgs args)
    {
        // Only Escape is handled; other keys are ignored.
        if (args.Key == "Escape")
        {
            Nav.Redirect(NavigationManager.BackupMenu);
        }
    }
}
