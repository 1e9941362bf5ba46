/*
 * Renders the backup page by hand as a render tree: a title, a folder field, a fixed file-name
 * note and two buttons. When BackupViewModel.BackupFolder is set, the folder field is bound to it;
 * clicking the field calls the page script window.openFolderPicker, and Escape goes back to the
 * backup menu. Perform Backup calls ViewModel.PerformBackup, and Return redirects to the backup
 * menu. ViewModel and Nav are injected in BackupView.razor.cs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using AlreBex.Web.Services.Navigation;
using AspNetComponents = Microsoft.AspNetCore.Components;

namespace AlreBex.Web.Backup;

[AspNetComponents.Route(NavigationManager.Backup)]
[AspNetComponents.Layout(typeof(AlreBex.Web.Components.Layout.MainLayout))]
public partial class BackupView
{
    [AspNetComponents.Inject]
    private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can match elements across renders;
    /// each call site must keep its own number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (AspNetComponents.RenderFragment)(title => title.AddContent(2, "Tellarix 4.0 Web CMS Backup")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container");
        builder.AddAttribute(5, "style", "margin-top: 100px; margin-bottom: 50px");

        // Title
        builder.AddMarkupContent(6, "<div class=\"row\"><div class=\"col-md-12 text-center\"><h1 class=\"display-4\">Backup</h1></div></div>");

        // Backup folder
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-md-12");
        builder.AddMarkupContent(11, "<label class=\"form-label\">Backup folder</label>");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "mb-3");
        // The two branches use separate sequence ranges, 14 to 19 and 20 to 24, so switching
        // between them replaces the input instead of patching it.
        if (ViewModel.BackupFolder != null)
        {
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "class", "form-control");
            builder.AddAttribute(16, "value", AspNetComponents.BindConverter.FormatValue(ViewModel.BackupFolder));
            // oninput with a binder writes every keystroke into BackupFolder.
            // SetUpdatesAttributeName tells the renderer that this handler keeps the value
            // attribute current.
            builder.AddAttribute(17, "oninput", AspNetComponents.EventCallback.Factory.CreateBinder(this, value => ViewModel.BackupFolder = value, ViewModel.BackupFolder));
            builder.SetUpdatesAttributeName("value");
            // Clicking the field calls the page function window.openFolderPicker.
            builder.AddAttribute(18, "onclick", AspNetComponents.EventCallback.Factory.Create<MouseEventArgs>(this, async () => await JS.InvokeVoidAsync("window.openFolderPicker")));
            builder.AddAttribute(19, "onkeydown", AspNetComponents.EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "class", "form-control");
            // With no folder set, a disabled input shows BackupFullPath. Because it is disabled it
            // takes no typing, so its binder is not reached that way.
            builder.AddAttribute(22, "value", AspNetComponents.BindConverter.FormatValue(ViewModel.BackupFullPath));
            builder.AddAttribute(23, "oninput", AspNetComponents.EventCallback.Factory.CreateBinder(this, value => ViewModel.BackupFullPath = value, ViewModel.BackupFullPath));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(24, "disabled", true);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // File name
        builder.AddMarkupContent(25, "<div class=\"row g-3\"><div class=\"col-md-6\"><label class=\"form-label\">File name:</label><div class=\"form-control bg-light\" id=\"backup-name\">Will be generated automatically with timestamp</div></div></div>");

        // Buttons
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "row g-4 mt-2");

        builder.OpenElement(28, "button");
        // The async lambda lets the component re-render once PerformBackup completes.
        builder.AddAttribute(29, "onclick", AspNetComponents.EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await ViewModel.PerformBackup(); }));
        builder.AddAttribute(30, "type", "button");
        builder.AddAttribute(31, "class", "btn btn-primary");
        builder.AddAttribute(32, "id", "backup-custom-button");
        builder.AddMarkupContent(33, "<i class=\"fas fa-file-invoice\"></i> Perform Backup");
        builder.CloseElement();

        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "type", "button");
        // Return navigates through Nav.Redirect to the backup menu, the same target that Escape
        // reaches in HandleKeyDown.
        builder.AddAttribute(36, "onclick", AspNetComponents.EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.Redirect(NavigationManager.BackupMenu)));
        builder.AddAttribute(37, "class", "btn btn-danger");
        builder.AddAttribute(38, "id", "return-btn");
        builder.AddMarkupContent(39, "<i class=\"fas fa-times\"></i> Return");
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }
}
