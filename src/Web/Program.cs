/*
 * Starts the web admin, which is Blazor interactive server components backed by the admin
 * services. AddAdminServices registers one shared ApiOptions and scoped clients, navigation and
 * view models, so each circuit gets its own instances.
 */
using AlreBex.Web.Backup;
using AlreBex.Web.Components;
using AlreBex.Web.Pair;
using AlreBex.Web.Services.Breadcrumb;
using AlreBex.Web.Services.Client;
using AlreBex.Web.Services.Navigation;

namespace AlreBex.Web
{
    /// <summary>
    /// The web admin: Blazor server pages that post their commands to the service.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Serves the framework's script from the build output, whatever the environment.
            builder.WebHost.UseStaticWebAssets();
            builder.Services.AddRazorComponents().AddInteractiveServerComponents();
            AddAdminServices(builder.Services);

            var app = builder.Build();
            // Razor component endpoints check antiforgery tokens on form posts, so this middleware
            // must be in the pipeline before they are mapped.
            app.UseAntiforgery();
            app.MapStaticAssets();
            app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
            app.Run();
        }

        /// <summary>
        /// The service address, including ALREBEX_PORT, is read once here, so a port change after
        /// startup is not seen.
        /// </summary>
        public static IServiceCollection AddAdminServices(IServiceCollection services) => services
            .AddSingleton(new ApiOptions { BaseUrl = SHARED_CONSTANTS.INTERPROCESS_COMMAND_ADDRESS + "/" })
            .AddScoped<ApiClient>()
            .AddScoped<NavigationManager>()
            .AddScoped<PageDispatcher>()
            .AddScoped<BreadcrumbService>()
            .AddScoped<BackupViewModel>()
            .AddScoped<PairViewModel>();
    }
}
