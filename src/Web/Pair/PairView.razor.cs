/*
 * Code-behind for PairView: it injects the view model, holds the values chosen in the five
 * selects, and sends Backspace or Escape to the workstack menu.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using AlreBex.Web.Pair;
using AlreBex.Web.Services.Navigation;
using static Microsoft.AspNetCore.Components.Web.RenderMode;

namespace AlreBex.Web.Pair;

public partial class PairView() : DisposableComponent
{
    [Inject]
    public required PairViewModel ViewModel { get; set; }

    void HandleKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Backspace" || args.Key == "Escape")
        {
            NavigationManager.NavigateTo(NavigationManager.WorkstackMenu);
        }
    }
    private bool isProcessing = false;
    /// <summary>
    /// Each of these five fields holds one select's current choice and starts null.
    /// </summary>
    private string? selectedEntryType;
    private string? selectedRequestProcedure;
    private string? selectedActionCode;
    private string? selectedScript;
    private string? selectedTransferPriority;
}
