/*
 * Hand-built render tree for the pair page: a heading, a left column with the Indicator select, a
 * description box and a row of action buttons, and a right column with more text fields and four
 * selects. Every select goes through AddSelect, which binds it to one of the selected fields in
 * the code-behind and fills it from a PairViewModel list. The action buttons are static markup
 * whose inline onclick changes location.href, so clicking one triggers a browser navigation rather
 * than a component event.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using AlreBex.Web.Services.Client;
using AlreBex.Web.Services.Navigation;
using AspNetComponents = Microsoft.AspNetCore.Components;

namespace AlreBex.Web.Pair;

[AspNetComponents.Route(NavigationManager.Pair)]
[AspNetComponents.Layout(typeof(AlreBex.Web.Components.Layout.MainLayout))]
public partial class PairView
{
    [AspNetComponents.Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [AspNetComponents.Inject]
    private IJSRuntime JS { get; set; } = default!;

    [AspNetComponents.Inject]
    private ApiClient apiClient { get; set; } = default!;

    /// <summary>
    /// Sequence numbers 0 to 38 are fixed per call site, and each AddSelect call takes one outer
    /// number, such as 14 for Indicator.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (AspNetComponents.RenderFragment)(title => title.AddContent(2, "Pair")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "container-fluid px-3");
        builder.AddAttribute(5, "style", "margin-top: 130px; margin-bottom: 50px");

        builder.AddMarkupContent(6, "<div class=\"row\"><div class=\"col-md-12 text-center\"><h1 class=\"display-4\">Pair</h1></div></div>");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row g-4");

        // Left column
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-md-6");

        // Indicator
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "mb-3");
        builder.AddMarkupContent(13, "<label class=\"form-label\">Indicator *</label>");
        // The Indicator select lists ViewModel.RequestProcedureList and writes the choice into
        // selectedRequestProcedure.
        AddSelect(builder, 14, selectedRequestProcedure, value => selectedRequestProcedure = value, "Select a Request Procedure", ViewModel.RequestProcedureList);
        builder.CloseElement();

        // Description
        builder.AddMarkupContent(15, "<div class=\"mb-3\"><label class=\"form-label\">Description</label><textarea class=\"form-control\" rows=\"10\"></textarea></div>");

        // Bottom actions
        builder.AddMarkupContent(16,
            "<div class=\"d-flex gap-2 mt-4\">"
            + "<button type=\"button\" class=\"btn btn-primary flex-fill\" onclick=\"location.href='/Workstack'\"><i class=\"fas fa-arrow-left\"></i>\n                    Launch Anonym\n                </button>"
            + "<button type=\"button\" class=\"btn btn-primary flex-fill\" onclick=\"location.href='/SearchPair'\"><i class=\"fas fa-check\"></i>\n                    Cancel\n                </button>"
            + "<button type=\"button\" class=\"btn btn-primary flex-fill\" onclick=\"location.href='/SearchPair'\"><i class=\"fas fa-check\"></i>\n                    Apply\n                </button>"
            + "<button type=\"button\" class=\"btn btn-danger flex-fill\" onclick=\"location.href='/MainMenu'\"><i class=\"fas fa-times\"></i>\n                    Delete\n                </button>"
            + "<button type=\"button\" class=\"btn btn-danger flex-fill\" onclick=\"location.href='/SearchPair'\"><i class=\"fas fa-check\"></i>\n                    Revoke\n                </button>"
            + "</div>");

        builder.CloseElement();

        // Right column
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "col-md-6");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "border-top pt-3");

        // Macsome and Extension
        builder.AddMarkupContent(21,
            "<div class=\"mb-3\"><label class=\"form-label\">Macsome</label><input type=\"text\" class=\"form-control\"></div>"
            + "<div class=\"mb-3\"><label class=\"form-label\">Extension</label><input type=\"text\" class=\"form-control\"></div>");

        // Entry type
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "mb-3");
        builder.AddMarkupContent(24, "<label class=\"form-label\">Entry Type</label>");
        // The Entry Type select reads EntryTypeList into selectedEntryType.
        AddSelect(builder, 25, selectedEntryType, value => selectedEntryType = value, "Select an EntryType", ViewModel.EntryTypeList);
        builder.CloseElement();

        // Request procedure
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "mb-3");
        builder.AddMarkupContent(28, "<label class=\"form-label\">Request Procedure *</label>");
        // The Request Procedure select lists ActionCodeList into selectedActionCode; that list
        // ends with the EMPTY_ENTRY option that PairViewModel appends.
        AddSelect(builder, 29, selectedActionCode, value => selectedActionCode = value, "Select an Action Code", ViewModel.ActionCodeList);
        builder.CloseElement();

        // Script
        builder.OpenElement(30, "div");
        // The Script select works like the others, bound to selectedScript over ScriptList.
        builder.AddAttribute(31, "class", "mb-3");
        builder.AddMarkupContent(32, "<label class=\"form-label\">Script</label>");
        AddSelect(builder, 33, selectedScript, value => selectedScript = value, "Select a Script", ViewModel.ScriptList);
        builder.CloseElement();

        // Transfert priority
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "mb-3");
        builder.AddMarkupContent(36, "<label class=\"form-label\">Transfert Priority</label>");
        // TransferPriorityList comes from VarPriority in the view model.
        AddSelect(builder, 37, selectedTransferPriority, value => selectedTransferPriority = value, "Select a Transfert Priority", ViewModel.TransferPriorityList);
        builder.CloseElement();

        // Anonym hospital and Recover
        builder.AddMarkupContent(38,
            "<div class=\"mb-3\"><label class=\"form-label\">Anonym Hospital</label><input type=\"text\" class=\"form-control\"></div>"
            + "<div class=\"mb-3\"><label class=\"form-label\">Recover</label><input type=\"text\" class=\"form-control\"></div>");

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the select in a region so its inner sequence numbers restart at 0, letting every call
    /// reuse 0 to 11 without clashing with the caller's numbers. The first option has an empty
    /// value and shows the placeholder. Each entry in options becomes an option whose value and
    /// text are the same string. The onchange binder calls setSelectedValue with the new choice,
    /// and SetUpdatesAttributeName marks value as kept current by that handler.
    /// </summary>
    private void AddSelect(RenderTreeBuilder builder, int sequence, string? selectedValue, Action<string?> setSelectedValue, string placeholder, string[] options)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "input-group");
        builder.OpenElement(2, "select");
        builder.AddAttribute(3, "class", "form-select form-control");
        builder.AddAttribute(4, "value", AspNetComponents.BindConverter.FormatValue(selectedValue));
        builder.AddAttribute(5, "onchange", AspNetComponents.EventCallback.Factory.CreateBinder(this, setSelectedValue, selectedValue));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(6, "option");
        builder.AddAttribute(7, "value", "");
        builder.AddContent(8, placeholder);
        builder.CloseElement();
        // All options share sequences 9 to 11, so the renderer matches them by position. The
        // arrays are rebuilt from RecordsCollection on each render, so options appear once
        // LoadRecordsAsync has stored a response and the page renders again.
        foreach (var option in options)
        {
            builder.OpenElement(9, "option");
            builder.AddAttribute(10, "value", option);
            builder.AddContent(11, option);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
