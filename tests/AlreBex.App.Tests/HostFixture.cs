/*
 * Starts the app once for the whole test collection, over a temporary data folder, and gives tests
 * helpers that run code on the host's UI dispatcher. InitializeAsync writes the tone file, sets
 * ALREBEX_MICROPHONE_WAV, starts the host and waits until the app is loaded. DisposeAsync stops
 * the dictation send and purge loops before deleting the folder. The waiting helpers poll a
 * condition on the dispatcher every 50 ms, and the navigation helper clears modal pages before it
 * switches flyout items.
 */
using AlreBex.Host;
using AlreBex.Services;

namespace AlreBex.AppTests;

/// <summary>
/// The app started once on the host example, over a new data folder; the microphone reads a
/// tone written here.
/// </summary>
public sealed class HostFixture : IAsyncLifetime
{
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("alrebex-app-").FullName;
    public AlreBexHost Host { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        var microphone = Path.Combine(DataFolder, "micro.wav");
        WriteTone(microphone, seconds: 1);
        // The variable is set before the host starts, so it is already in place whenever the app
        // reads it.
        Environment.SetEnvironmentVariable("ALREBEX_MICROPHONE_WAV", microphone);
        Host = await AlreBexHost.StartAsync(Path.Combine(DataFolder, "device"));
        await WaitUntilAsync(() => App.IsLoaded);
    }

    public Task DisposeAsync()
    {
        DictationsManager.StopAutoSendLoop();
        DictationsManager.StopAutoPurgeLoop();
        // An IOException while deleting is ignored, so leftover files never fail the run.
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        return Task.CompletedTask;
    }

    /// <summary>
    /// A 16 kHz mono 16-bit WAV file holding a 440 Hz tone.
    /// </summary>
    public static void WriteTone(string path, double seconds)
    {
        // Worked numbers for seconds = 1: 16000 samples of 2 bytes give a data size of 32000 and a
        // RIFF size of 36 + 32000 = 32036.
        var samples = (int)(16000 * seconds);
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write("RIFF"u8); writer.Write(36 + samples * 2); writer.Write("WAVEfmt "u8);
        // The fmt chunk holds size 16, PCM format 1, one channel, 16000 samples per second, a byte
        // rate of 16000 × 2 = 32000, a block of 2 bytes and 16 bits per sample.
        writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(16000); writer.Write(32000); writer.Write((short)2); writer.Write((short)16);
        writer.Write("data"u8); writer.Write(samples * 2);
        // Each sample is a 440 Hz sine scaled to 8000, well under the 16-bit limit of 32767.
        for (var i = 0; i < samples; i++) writer.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 16000)));
    }

    public Task Ui(Action action) => Host.Dispatcher.InvokeAsync(action);

    /// <summary>
    /// Wrapping the result in Task.FromResult selects the dispatcher overload that returns a Task
    /// of T, so the value comes back to the caller.
    /// </summary>
    public Task<T> Ui<T>(Func<T> function) => Host.Dispatcher.InvokeAsync(() => Task.FromResult(function()));

    /// <summary>
    /// The condition runs on the dispatcher, and the clock is read only after a false result. A
    /// condition that is true on its last check therefore still passes, and a false one ends in
    /// TimeoutException once the deadline is past.
    /// </summary>
    public async Task WaitUntilAsync(Func<bool> condition, int timeoutMilliseconds = 10000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
        while (!await Ui(condition))
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("La condition attendue n'est pas venue");
            await Task.Delay(50);
        }
    }

    public async Task<T> WaitForPageAsync<T>() where T : Page
    {
        await WaitUntilAsync(() => Host.CurrentPage is T);
        return (T)await Ui(() => Host.CurrentPage!);
    }

    /// <summary>
    /// Makes sure a site is active, adding one through the site pages when there is none.
    /// </summary>
    public async Task EnsureSiteAsync()
    {
        // When no site is active, one is added by running SiteTests' add-a-site test with this
        // same fixture.
        if (AlreBex.Services.SitesManager.GetActiveSite() == null)
        {
            await new SiteTests(this).Add_a_site_from_the_sites_page_with_an_imported_configuration();
        }
    }

    public async Task<T> ShowFlyoutItemAsync<T>(int index) where T : Page
    {
        // One dispatcher call pops every modal page first, so the chosen flyout item is not left
        // hidden behind one. It then pops that item's navigation stack to the root.
        await Host.Dispatcher.InvokeAsync(async () =>
        {
            while (Host.Window.Navigation.ModalStack.Count > 0) await Host.Window.Navigation.PopModalAsync(false);
            Host.Shell.CurrentItem = Host.Shell.Items[index];
            await Host.Shell.Navigation.PopToRootAsync(false);
            return true;
        });
        return await WaitForPageAsync<T>();
    }

    /// <summary>
    /// The popup shown (as a modal page) once it is there.
    /// </summary>
    public async Task<T> WaitUntilPopupAsync<T>() where T : CommunityToolkit.Maui.Views.Popup
    {
        // Popups appear as the current page: a ContentPage whose Content is the popup itself.
        await WaitUntilAsync(() => (Host.CurrentPage as ContentPage)?.Content is T);
        return await Ui(() => (T)((ContentPage)Host.CurrentPage!).Content);
    }

    public static int FreePort()
    {
        // Port 0 makes the system pick a free loopback port. The port is read from the endpoint
        // and then released for the caller to bind.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public Task Click(Page page, string name) => Ui(() => page.FindByName<Button>(name).SendClicked());

    /// <summary>
    /// Press raises Pressed then Released, for buttons handled through those events rather than
    /// through Clicked.
    /// </summary>
    public Task Press(Page page, string name) => Ui(() => { var b = page.FindByName<Button>(name); b.SendPressed(); b.SendReleased(); });
}

/// <summary>
/// Test classes in the app collection share this one fixture, and xUnit runs them one at a time, so
/// they drive the same app in turn.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<HostFixture>;

/// <summary>
/// GetType().GetField finds only fields declared on the runtime type, not private fields of its
/// base classes. An unknown name ends in a NullReferenceException.
/// </summary>
public static class Reflect
{
    /// <summary>
    /// A private field of a page, as the page's own code sees it.
    /// </summary>
    public static T Field<T>(object target, string name)
        => (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.GetValue(target)!;
}
