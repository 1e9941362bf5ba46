// What the Android host does for the app: it registers the platform services, builds the app,
// creates its window with handlers (here stand-ins drawing nothing, so pages are created and
// alerts can be answered) and starts MainActivity.
using Android.Content;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Platform;

namespace AlreBex.Host;

public sealed class AlreBexHost
{
    public required HostDispatcher Dispatcher { get; init; }
    public required HostLauncher Launcher { get; init; }
    public required IMauiContext Context { get; init; }
    public App App { get; private set; } = null!;
    public Window Window { get; private set; } = null!;
    public MainActivity Activity { get; private set; } = null!;
    public AppShell Shell => (AppShell)Window.Page!;

    /// <summary>
    /// The alerts shown, as "title : message".
    /// </summary>
    public List<string> Alerts { get; } = [];

    /// <summary>
    /// Registers the platform services (handed to MAUI's static APIs by Build), then builds the
    /// app, creates its window and starts MainActivity, with the .vpconf file opened, if any.
    /// </summary>
    public static async Task<AlreBexHost> StartAsync(string dataFolder, string? vpconfPath = null)
    {
        Directory.CreateDirectory(dataFolder);
        var dispatcher = new HostDispatcher();
        var vibrator = new HostVibrator();
        var launcher = new HostLauncher();
        AlreBexHost? host = null;

        var builder = MauiApp.CreateBuilder();
        builder.Services.AddSingleton<IDispatcherProvider>(dispatcher);
        builder.Services.AddSingleton<IPreferences>(new FilePreferences(Path.Combine(dataFolder, "preferences.json")));
        builder.Services.AddSingleton<IFileSystem>(new HostFileSystem(dataFolder));
        builder.Services.AddSingleton<IAppInfo>(new HostAppInfo());
        builder.Services.AddSingleton<IDeviceInfo>(new HostDeviceInfo());
        builder.Services.AddSingleton<IDeviceDisplay>(new HostDeviceDisplay());
        builder.Services.AddSingleton<IHapticFeedback>(vibrator);
        builder.Services.AddSingleton<IVibration>(vibrator);
        builder.Services.AddSingleton<ILauncher>(launcher);
        builder.Services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert",
            (_, _) => (page, alert) => Task.FromResult(host!.Answer(alert)));
        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<Window, StubElementHandler>();
            handlers.AddHandler<Page, StubViewHandler>();
        });
        var platform = builder.Build();
#pragma warning disable CS0618
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new HostFontNamedSizeService());
#pragma warning restore CS0618

        host = new AlreBexHost
        {
            Dispatcher = dispatcher,
            Launcher = launcher,
            Context = new MauiContext(platform.Services),
        };
        await dispatcher.InvokeAsync(() => host.Start(vpconfPath));
        return host;
    }

    private void Start(string? vpconfPath)
    {
        var mauiApp = MauiProgram.CreateMauiApp();
        App = (App)mauiApp.Services.GetRequiredService<IApplication>();

        Window = (Window)((IApplication)App).CreateWindow(new ActivationState(Context));
        Window.DescendantAdded += (_, e) => { if (e.Element is Page page) GiveHandler(page); };
        Window.ModalPushed += (_, e) => GiveHandler(e.Modal);
        Window.ToHandler(Context);
        GiveHandler(Window.Page!);
        // As Android's shell renderer does, the shown content's page is made when shown.
        Shell.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Shell.CurrentItem)) ShowCurrentContent(); };
        ShowCurrentContent();
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();

        Activity = new MainActivity
        {
            Intent = vpconfPath == null ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Android.Net.Uri.Parse(Path.GetFullPath(vpconfPath))),
        };
        Activity.PerformCreate();
    }

    private void ShowCurrentContent()
    {
        if (Shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
        {
            GiveHandler(content.GetOrCreateContent());
        }
    }

    private void GiveHandler(Page page)
    {
        if (page.Handler == null)
        {
            page.ToHandler(Context);
        }
    }

    /// <summary>
    /// Every alert is accepted, as a user tapping its accept button would.
    /// </summary>
    private bool Answer(AlertArguments alert)
    {
        Alerts.Add($"{alert.Title} : {alert.Message}");
        Console.WriteLine($"[Alerte] {alert.Title} : {alert.Message} -> {alert.Accept}");
        return true;
    }

    /// <summary>
    /// The page shown: the top modal page, else the shell's current page.
    /// </summary>
    public Page? CurrentPage => Window.Navigation.ModalStack.LastOrDefault() ?? Shell.CurrentPage;

    /// <summary>
    /// The shell's flyout as lines: its items, the site list with the active site marked, and the
    /// version and channel.
    /// </summary>
    public List<string> DescribeShell()
    {
        var lines = new List<string>();
        foreach (var item in Shell.Items)
        {
            // A menu item stands in the shell wrapped in an item of MAUI's own.
            if (item.GetType().GetProperty("MenuItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetValue(item) is MenuItem menu)
            {
                var heading = (Microsoft.Maui.Controls.Shell.GetMenuItemTemplate(menu)?.CreateContent() as Layout)?.Children.OfType<Label>().LastOrDefault()?.Text;
                var text = menu is SiteMenuItem site ? $"  {(site.IsActive ? "(*)" : "( )")} {site.Text}" : heading ?? menu.Text;
                if (!string.IsNullOrEmpty(text)) lines.Add(text);
            }
            else
            {
                lines.Add(item.Title);
            }
        }
        lines.Add($"Version {AppInfo.VersionString} {App.CurrentDeploymentChannel}");
        return lines;
    }

    private sealed class StubElementHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement, ElementHandler<IElement, object>>())
    {
        protected override object CreatePlatformElement() => new();
    }

    private sealed class StubViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, ViewHandler<IView, object>>())
    {
        protected override object CreatePlatformView() => new();
    }
}
