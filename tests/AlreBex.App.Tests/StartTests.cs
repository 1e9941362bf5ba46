/*
 * Starts the host application as a separate dotnet process, or drives the shell of the shared app
 * host, to check what a start shows and what settings survive. RunHostAsync returns the host's
 * console lines up to the one naming the active site, which the start tests search for flyout
 * entries, counts and the theme. The settings and about tests click shell controls found by
 * reflection. Each test restores what it changed, such as the theme, the purge delay, the settings
 * file and the shown page, so the shared host stays as the other tests expect.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using AlreBex.Objects;
using AlreBex.Services;
using AlreBex.Services.Data;

namespace AlreBex.AppTests;

[Collection("app")]
public class StartTests(HostFixture app)
{
    /// <summary>
    /// Runs the host example as the README starts it, until it has printed the page shown.
    /// </summary>
    public static async Task<List<string>> RunHostAsync(string dataFolder, string? vpconf = null)
    {
        // Output is redirected and the shell is not used, so the host's lines can be read from
        // StandardOutput.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AlreBex.Host.dll"));
        start.ArgumentList.Add(dataFolder);
        if (vpconf != null) start.ArgumentList.Add(vpconf);
        using var process = Process.Start(start)!;
        var lines = new List<string>();
        try
        {
            // If the marker line never comes, ReadLineAsync is cancelled after 60 s and throws,
            // which fails the test instead of letting it hang.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            // A null line means the host closed its output before the marker, and the lines read
            // so far are returned.
            while (await process.StandardOutput.ReadLineAsync(timeout.Token) is string line)
            {
                lines.Add(line);
                if (line.StartsWith("Site actif : ")) break;
            }
        }
        finally
        {
            // The host keeps running after it prints its page, so the whole process tree is killed
            // even when the loop left normally.
            process.Kill(true);
        }
        return lines;
    }

    [Fact]
    public async Task Start_shows_the_shell_with_the_active_site_and_the_dictation_counts()
    {
        var device = Path.Combine(app.DataFolder, "started");
        var nord = new Site { Name = "Nord", ServerGuid = "n", IsActive = true, DefaultAuthor = new LoginUserInfo { LoginName = "jdupont" } };
        var sud = new Site { Name = "Sud", ServerGuid = "s", DefaultAuthor = new LoginUserInfo { LoginName = "pmartin" } };
        // Builds the data layout the host loads from: the sites in AppData/Sites/sites.json and
        // each dictation in AppData/Dictations/UId/dictation.json.
        Directory.CreateDirectory(Path.Combine(device, "AppData", "Sites"));
        File.WriteAllText(Path.Combine(device, "AppData", "Sites", "sites.json"), JsonConvert.SerializeObject(new[] { nord, sud }));
        // One draft and one sent dictation, both on the active site, so each tab count below is 1.
        foreach (var dictation in new[] { new Dictation { Site = nord, IdentValue = "A" }, new Dictation { Site = nord, IdentValue = "B", SendState = Dictation.SendStates.Sent, SentUTC = DateTime.Now } })
        {
            var folder = Directory.CreateDirectory(Path.Combine(device, "AppData", "Dictations", dictation.UId.ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "dictation.json"), JsonConvert.SerializeObject(dictation));
        }

        var lines = await RunHostAsync(device);

        // The first line is skipped. The next six are the three flyout entries, the site header
        // and one radio line per site, with the active site marked "(*)".
        Assert.Equal(["Dictées", "Sites et workflow", "Paramètres", "Site actif :", "  (*) Nord (jdupont)", "  ( ) Sud (pmartin)"], lines.Skip(1).Take(6));
        Assert.Contains("== Page : Dictées ==", lines);
        Assert.Contains("Boîte d'envoi (1)", lines);
        Assert.Contains("Dictées envoyées (1)", lines);
        Assert.Contains(lines, l => l.StartsWith("Version 0.3.2.6"));
    }

    [Fact]
    public async Task Theme_toggled_in_one_start_is_the_one_loaded_at_the_next()
    {
        var before = await app.Ui(() => Application.Current!.UserAppTheme);
        await app.Ui(() => Reflect.Field<Button>(app.Host.Shell, "ModeButton").SendClicked());
        var toggled = await app.Ui(() => Application.Current!.UserAppTheme);
        Assert.NotEqual(before, toggled);

        // A fresh process started on the device folder reports the toggled theme, which shows the
        // toggle was stored there.
        var lines = await RunHostAsync(Path.Combine(app.DataFolder, "device"));

        Assert.Contains($"Thème : {toggled}", lines);
        // Toggles back so the shared host keeps its original theme.
        await app.Ui(() => Reflect.Field<Button>(app.Host.Shell, "ModeButton").SendClicked());
    }

    [Fact]
    public async Task Settings_page_clamps_the_purge_delay_and_keeps_it()
    {
        // The settings entry is a MenuItem field of the shell, reached by reflection and activated
        // through IMenuItemController.
        await app.Ui(() => ((IMenuItemController)Reflect.Field<MenuItem>(app.Host.Shell, "SettingsItem")).Activate());
        var settings = await app.WaitForPageAsync<SettingsPage>();
        var entry = settings.FindByName<Entry>("PurgeDelayEntry");

        await app.Ui(() => entry.Text = "400");
        // A value above the maximum is clamped to 365 as soon as it is typed.
        Assert.Equal("365", await app.Ui(() => entry.Text));
        // 0 is corrected to 1 only when the entry loses focus, which is simulated here by focusing
        // and then unfocusing it.
        await app.Ui(() => { entry.Text = "0"; ((IView)entry).IsFocused = true; ((IView)entry).IsFocused = false; });
        Assert.Equal("1", await app.Ui(() => entry.Text));
        // A fresh page shows 1, so the corrected value was stored.
        Assert.Equal("1", await app.Ui(() => new SettingsPage().FindByName<Entry>("PurgeDelayEntry").Text));
        await app.Ui(() => { entry.Text = "abc"; ((IView)entry).IsFocused = true; ((IView)entry).IsFocused = false; });
        // Text that is not a number falls back to the last stored value, 1.
        Assert.Equal("1", await app.Ui(() => entry.Text));
        // Restores 30 so later tests find the usual delay.
        await app.Ui(() => { entry.Text = "30"; ((IView)entry).IsFocused = true; ((IView)entry).IsFocused = false; });

        Assert.False(await app.Ui(() => settings.FindByName<VerticalStackLayout>("DebuggingSettings").IsVisible));
        // DebuggingSettings becomes visible only after the settings file is rewritten with
        // DebugMode and reloaded. The page built after the reload shows it.
        await DataController.SaveInAppDataSettings("settings.json", new Settings { DebugMode = true });
        await SettingsManager.LoadSettingsAsync();
        Assert.True(await app.Ui(() => new SettingsPage().FindByName<VerticalStackLayout>("DebuggingSettings").IsVisible));
        // An empty Settings object is written back and reloaded so debug mode does not stay on for
        // other tests.
        await DataController.SaveInAppDataSettings("settings.json", new Settings());
        await SettingsManager.LoadSettingsAsync();
    }

    [Fact]
    public async Task About_page_shows_the_version_and_opens_the_site()
    {
        await app.Ui(() => Reflect.Field<Button>(app.Host.Shell, "AboutButton").SendClicked());
        var about = await app.WaitForPageAsync<AboutPage>();

        Assert.Equal("v.0.3.2.6", await app.Ui(() => about.FindByName<Label>("VersionWarningLabel").Text));
        await app.Ui(() => about.Content.GetVisualTreeDescendants().OfType<Button>().First(b => b.Text == "Accéder au site web").SendClicked());
        // The host's launcher records the links it was asked to open, and the about button must
        // have opened the publisher's site.
        await app.WaitUntilAsync(() => app.Host.Launcher.Opened.Contains("https://publisher.example/"));
        // Returns to the dictation list, where the other tests expect to start.
        await app.ShowFlyoutItemAsync<DictationsPage>(0);
    }
}
