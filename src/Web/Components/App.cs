/*
 * Builds the whole HTML document by hand in a render tree. The head holds the meta and base tags,
 * a small script and a HeadOutlet. The body holds Routes, and the Blazor web script comes last.
 * Routes hands each URL to the Router, which finds routable components in this assembly and
 * renders the match through RouteView inside MainLayout. HeadOutlet and Routes both run in the
 * InteractiveServer render mode.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace AlreBex.Web.Components
{
    /// <summary>
    /// The document of every page: head, router and the Blazor script.
    /// </summary>
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<!DOCTYPE html>");
            builder.OpenElement(1, "html");
            builder.AddAttribute(2, "lang", "en");
            builder.OpenElement(3, "head");
            builder.AddMarkupContent(4, "<meta charset=\"utf-8\" /><base href=\"/\" />");
            // The backup folder field selects its path for editing when clicked.
            builder.AddMarkupContent(5, "<script>window.openFolderPicker = () => { const field = document.activeElement; if (field && field.select) { field.select(); } };</script>");
            builder.OpenComponent<HeadOutlet>(6);
            // HeadOutlet gets the same render mode as Routes below, so head content set by
            // interactive pages goes to an outlet that is itself interactive.
            builder.AddComponentRenderMode(RenderMode.InteractiveServer);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(7, "body");
            builder.OpenComponent<Routes>(8);
            builder.AddComponentRenderMode(RenderMode.InteractiveServer);
            builder.CloseComponent();
            // This script comes after Routes in the body and starts the connection that makes the
            // InteractiveServer components live.
            builder.AddMarkupContent(9, "<script src=\"_framework/blazor.web.js\"></script>");
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    public class Routes : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            builder.AddAttribute(1, nameof(Router.AppAssembly), typeof(Routes).Assembly);
            // The Found fragment takes the matched RouteData and returns a fragment that writes a
            // RouteView. Its sequence numbers start again at 0 because it writes to a builder of
            // its own.
            builder.AddAttribute(2, nameof(Router.Found), (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => found =>
            {
                found.OpenComponent<RouteView>(0);
                found.AddAttribute(1, nameof(RouteView.RouteData), routeData);
                found.AddAttribute(2, nameof(RouteView.DefaultLayout), typeof(Layout.MainLayout));
                found.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
