/*
 * Renders each page inside a layout topped by a breadcrumb nav, read from the injected
 * BreadcrumbService. On initialisation it subscribes to the service's OnChange and adds the trunk
 * entry when the trail is empty. Each change re-renders the layout through InvokeAsync, and
 * Dispose removes the subscription so the service stops calling a disposed component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using AlreBex.Web.Services.Breadcrumb;

namespace AlreBex.Web.Components.Layout
{
    /// <summary>
    /// The breadcrumb trail above the page.
    /// </summary>
    public class MainLayout : LayoutComponentBase, IDisposable
    {
        [Inject]
        private BreadcrumbService Breadcrumbs { get; set; } = default!;

        protected override void OnInitialized()
        {
            Breadcrumbs.OnChange += OnBreadcrumbsChanged;
            if (Breadcrumbs.Breadcrumbs.Count == 0)
            {
                Breadcrumbs.SetTrunkBreadcrumb();
            }
        }

        /// <summary>
        /// OnChange may be raised outside this component's dispatcher, so StateHasChanged is
        /// marshalled through InvokeAsync. The returned task is discarded.
        /// </summary>
        private void OnBreadcrumbsChanged(List<BreadcrumbItem> breadcrumbs) => _ = InvokeAsync(StateHasChanged);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "breadcrumb");
            foreach (var item in Breadcrumbs.Breadcrumbs)
            {
                builder.OpenElement(2, "a");
                builder.AddAttribute(3, "class", "breadcrumb-item");
                if (item.Url != null)
                {
                    builder.AddAttribute(4, "href", item.Url);
                }
                if (item.Action != null)
                {
                    // The click is bound through EventCallback with this layout as receiver, so
                    // the layout re-renders after Action runs. An item may carry both an href and
                    // an onclick.
                    builder.AddAttribute(5, "onclick", EventCallback.Factory.Create(this, item.Action));
                }
                // A null Icon gives an empty class on the i element. The icon goes in as raw
                // markup, while Text goes through AddContent and is encoded.
                builder.AddMarkupContent(6, $"<i class=\"{item.Icon}\"></i> ");
                builder.AddContent(7, item.Text);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddContent(8, Body);
        }

        public void Dispose() => Breadcrumbs.OnChange -= OnBreadcrumbsChanged;
    }
}
