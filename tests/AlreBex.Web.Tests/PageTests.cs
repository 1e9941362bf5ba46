/*
 * Renders the admin Blazor pages with bUnit against the live service from the shared fixture,
 * using the same service registrations as the web program. The backup and pair pages are driven
 * through their markup. The pair view model is checked directly, both for how it shapes the lists
 * loaded from the service and for what it keeps when the service cannot be reached. The breadcrumb
 * service is checked on its own.
 */
using System.Net.Http;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using AlreBex.Service.Tests;
using AlreBex.Web.Backup;
using AlreBex.Web.Pair;
using AlreBex.Web.Services.Breadcrumb;

namespace AlreBex.Web.Tests;

[Collection("service")]
public class PageTests(ServiceFixture service) : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a fresh context, and Dispose
    /// releases it.
    /// </summary>
    private readonly BunitContext context = CreateContext();

    private static BunitContext CreateContext()
    {
        var context = new BunitContext();
        // Loose mode answers components' JavaScript calls with default values instead of failing
        // the render.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        Program.AddAdminServices(context.Services);
        // Marks rendering as interactive on the server, so components that check RendererInfo take
        // their interactive path.
        context.Renderer.SetRendererInfo(new RendererInfo("Server", isInteractive: true));
        return context;
    }

    public void Dispose() => context.Dispose();

    [Fact]
    public async Task Backup_page_posts_the_typed_folder_to_the_service_and_returns_to_the_menu()
    {
        var page = context.Render<BackupView>();
        var folder = Path.Combine(service.DataFolder, "web-backup");

        var input = page.Find("input.form-control");
        // The field starts enabled and filled with the configured default backup directory.
        Assert.False(input.HasAttribute("disabled"));
        Assert.Equal(CONFIGURATIONS.BACKUP_DIRECTORY, input.GetAttribute("value"));
        input.Input(folder);

        await page.Find("#backup-custom-button").ClickAsync(new());
        // The page's command asks for the password backup too, whose SELECT ... INTO SQLite refuses:
        // the file attached for the backup stays empty.
        Assert.Equal(0, new FileInfo(Assert.Single(Directory.GetFiles(folder))).Length);

        page.Find("#return-btn").Click();
        // NavigationManager on its own resolves to the app's class of route constants, so the
        // framework navigation service has to be fetched by its full name.
        Assert.EndsWith(NavigationManager.BackupMenu, context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
        context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo("/backup");
        // Backspace in the field leaves the page where it is, while Escape returns to the backup
        // menu.
        page.Find("input.form-control").KeyDown("Backspace");
        Assert.EndsWith("/backup", context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
        page.Find("input.form-control").KeyDown("Escape");
        Assert.EndsWith(NavigationManager.BackupMenu, context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
    }

    [Fact]
    public void Pair_page_shows_the_lists_loaded_from_the_service()
    {
        service.Sql("DELETE FROM ListValues; INSERT INTO ListValues VALUES ('Script','Standard',1),('Script','Urgent',2),('CmsType','Courrier',1),('DictationType','CR',1)");

        var page = context.Render<PairView>();

        // The lists arrive asynchronously from the service, so the assertion is retried until the
        // markup shows a loaded value.
        page.WaitForAssertion(() => Assert.Contains("Urgent", page.Markup));
        var options = page.FindAll("option").Select(o => o.TextContent).ToList();
        Assert.Contains("Standard", options);
        Assert.Contains("Courrier", options);
        Assert.Contains("CR", options);
    }

    [Fact]
    public void Pair_lists_drop_trailing_separators_and_two_of_them_get_an_empty_entry()
    {
        // The empty Priority value must be dropped, CodeAction and DictationType each gain
        // EMPTY_ENTRY at the end, and with no Script rows the script list stays empty.
        service.Sql("DELETE FROM ListValues; INSERT INTO ListValues VALUES ('Priority','Haute',1),('Priority','',2),('CodeAction','A1',1),('DictationType','CR',1)");
        var viewModel = context.Services.GetRequiredService<PairViewModel>();
        viewModel.LoadRecordsAsync().Wait();

        Assert.Equal(["Haute"], viewModel.IndicatorList);
        Assert.Equal(["A1", PairViewModel.EMPTY_ENTRY], viewModel.ActionCodeList);
        Assert.Equal(["CR", PairViewModel.EMPTY_ENTRY], viewModel.RequestProcedureList);
        Assert.Empty(viewModel.ScriptList);
    }

    [Fact]
    public async Task Pair_view_model_keeps_no_lists_when_the_service_answers_an_error()
    {
        var port = Environment.GetEnvironmentVariable("ALREBEX_PORT");
        // Pointing the port at an unused one leaves the view model's request with no service to
        // answer it; the old value is restored in finally for the other tests.
        Environment.SetEnvironmentVariable("ALREBEX_PORT", ServiceFixture.FreePort().ToString());
        try
        {
            var viewModel = context.Services.GetRequiredService<PairViewModel>();
            await viewModel.LoadRecordsAsync();

            Assert.NotNull(viewModel.ErrorMessage);
            Assert.Empty(viewModel.Records);
            Assert.Empty(viewModel.ScriptList);
        }
        finally
        {
            Environment.SetEnvironmentVariable("ALREBEX_PORT", port);
        }
    }

    [Fact]
    public void Breadcrumbs_set_the_trails_they_define()
    {
        var breadcrumbs = new BreadcrumbService();
        var changes = 0;
        // The count reaches 3 across the two setters and the first crumb's action.
        breadcrumbs.OnChange += _ => changes++;

        breadcrumbs.SetLeafBreadcrumb();
        Assert.Equal([NavigationManager.WorkstackMenu, NavigationManager.FolderConfiguration, NavigationManager.Backup, NavigationManager.Dictations, NavigationManager.ScriptExecution], breadcrumbs.Breadcrumbs.Select(b => b.Url));

        breadcrumbs.SetTrunkBreadcrumb();
        Assert.Equal("Administration", breadcrumbs.Breadcrumbs[0].Text);
        breadcrumbs.Breadcrumbs[0].Action!();
        Assert.Equal(3, changes);
    }
}

/// <summary>
/// Declaring the same collection here puts this assembly's tests on one shared fixture, so they run
/// one after another against one service.
/// </summary>
[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>;
