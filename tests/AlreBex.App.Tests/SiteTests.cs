/*
 * Exercises site creation, editing, activation and configuration import through the pages of the
 * shared app host, and checks the result in SitesManager and in the shell's flyout text. The
 * Vpconf catalogue is the common input. It reaches the app through App.IncomingVPConf, a file
 * opened with the app, a scanned code supplied through ALREBEX_CAMERA_CODE, or Catalogue.Parse
 * plus ImportCatalogueProperties. Some tests leave state that others find, such as the guid-nord
 * site created by the first test. For that reason the activation test switches the active site
 * back before it ends.
 */
using AlreBex.Objects;
using AlreBex.Services;

namespace AlreBex.AppTests;

[Collection("app")]
public class SiteTests(HostFixture app)
{
    /// <summary>
    /// The catalogue gives the delivery type, the server guid and name, and three edit rights. It
    /// also lists users whose Role is Dictant (authors) or Secretaire (recipients), and two
    /// worktypes that become the site's topics.
    /// </summary>
    public const string Vpconf = """
        <Catalogue>
          <Configuration><TypeOfDelivery>EXC</TypeOfDelivery><SystemGuid>guid-nord</SystemGuid><ServerName>Clinique Nord</ServerName>
            <CanEditServerName>true</CanEditServerName><CanEditServerProperties>true</CanEditServerProperties><ShowServerProperties>true</ShowServerProperties></Configuration>
          <LoginUserInfos>
            <LoginUserInfo><LoginName>jdupont</LoginName><DisplayName>Jean Dupont</DisplayName><Role>Dictant</Role></LoginUserInfo>
            <LoginUserInfo><LoginName>pmartin</LoginName><DisplayName>Paul Martin</DisplayName><Role>Dictant</Role></LoginUserInfo>
            <LoginUserInfo><LoginName>sec-radio</LoginName><DisplayName>Service Radiologie</DisplayName><Role>Secretaire</Role></LoginUserInfo>
            <LoginUserInfo><LoginName>sec-cardio</LoginName><DisplayName>Service Cardiologie</DisplayName><Role>Secretaire</Role></LoginUserInfo>
            <LoginUserInfo><LoginName>mlefort</LoginName><DisplayName>Marie Lefort</DisplayName><Role>Secretaire</Role></LoginUserInfo>
          </LoginUserInfos>
          <Worktypes><Worktype><Nom>Courrier</Nom></Worktype><Worktype><Nom>Compte rendu</Nom></Worktype></Worktypes>
        </Catalogue>
        """;

    [Fact]
    public async Task Add_a_site_from_the_sites_page_with_an_imported_configuration()
    {
        // Item 1 of the shell is the sites page.
        await app.Ui(() => app.Host.Shell.CurrentItem = app.Host.Shell.Items[1]);
        var sites = await app.WaitForPageAsync<SitesPage>();
        // The configuration is placed before the add button is pressed so that the new editor
        // pre-fills its fields from it.
        await app.Ui(() => App.IncomingVPConf = Vpconf);
        await app.Click(sites, "AddSiteButton");

        var editor = await app.WaitForPageAsync<SiteEditorPage>();
        // The name from the catalogue appearing in NameEntry is the sign that the import has been
        // applied.
        await app.WaitUntilAsync(() => editor.FindByName<Entry>("NameEntry").Text == "Clinique Nord");
        await app.Ui(() =>
        {
            // Port 1 is only stored and never reached in this test.
            editor.FindByName<Entry>("MSEURLEntry").Text = "http://127.0.0.1:1/EWS/Exchange.asmx";
            editor.FindByName<Entry>("MSELoginEntry").Text = "jdupont";
        });
        await app.Click(editor, "NextButton");

        var workflow = await app.WaitForPageAsync<WorkflowEditorPage>();
        // The save waits until the recipient picker has a selection, so the recipient it stores is
        // the default the workflow page picked.
        await app.WaitUntilAsync(() => workflow.FindByName<Picker>("DestinatairePicker").SelectedItem != null);
        await app.Click(workflow, "SaveButton");

        await app.WaitForPageAsync<SitesPage>();
        var site = SitesManager.GetSites().Last();
        Assert.Equal("guid-nord", site.ServerGuid);
        Assert.True(site.IsActive);
        Assert.Equal("http://127.0.0.1:1/EWS/Exchange.asmx", site.MSEURL);
        // The stored default recipient is sec-cardio, not sec-radio, which is the first recipient
        // listed in the catalogue.
        Assert.Equal("sec-cardio", site.DefaultRecipient?.LoginName);
        // DescribeShell marks the active site with "(*)" followed by its name and default author.
        await app.WaitUntilAsync(() => app.Host.DescribeShell().Any(l => l.Contains("(*) Clinique Nord (jdupont)")));
        // Saving a new site made it active and left no other site active.
        Assert.Single(SitesManager.GetSites(), s => s.IsActive);
    }

    private async Task<SiteEditorPage> OpenSiteAsync(Site site)
    {
        // Builds a row from the list's own item template, bound to the given site, and adds it to
        // the grid that holds the RefreshView so it sits in the visual tree. It then clicks the
        // row's single button, which opens the site editor. This does not depend on the list
        // having created its rows.
        var sites = await app.ShowFlyoutItemAsync<SitesPage>(1);
        await app.Ui(() =>
        {
            var item = (View)sites.FindByName<CollectionView>("SitesListView").ItemTemplate.CreateContent();
            item.BindingContext = site;
            ((Grid)sites.FindByName<RefreshView>("RefreshViewControl").Parent).Add(item);
            item.GetVisualTreeDescendants().OfType<Button>().Single().SendClicked();
        });
        return await app.WaitForPageAsync<SiteEditorPage>();
    }

    [Fact]
    public async Task Edit_a_site_then_its_workflow_defaults()
    {
        await app.EnsureSiteAsync();
        var site = SitesManager.GetActiveSite()!;
        var editor = await OpenSiteAsync(site);

        await app.Ui(() => editor.FindByName<Entry>("MSEVSLoginEntry").Text = "voix@clinique.example");
        await app.Click(editor, "NextButton");
        var workflow = await app.WaitForPageAsync<WorkflowEditorPage>();
        // The pickers are filled asynchronously, so the selections are set only once the
        // dictionary picker has its items.
        await app.WaitUntilAsync(() => workflow.FindByName<Picker>("DictionnairePicker").ItemsSource != null);
        // Index 1 of the dictation type picker is stored as DigitalDictation. The dictionary
        // picker is set by value and stored as the default worktype.
        await app.Ui(() => { workflow.FindByName<Picker>("DictationTypePicker").SelectedIndex = 1; workflow.FindByName<Picker>("DictionnairePicker").SelectedItem = "Compte rendu"; });
        await app.Click(workflow, "SaveButton");
        await app.WaitForPageAsync<SitesPage>();

        var stored = SitesManager.GetSites().Single(s => s.Id == site.Id);
        Assert.Equal("voix@clinique.example", stored.MSEVSLogin);
        Assert.Equal(Site.DictationTypes.DigitalDictation, stored.DefaultDictationType);
        Assert.Equal("Compte rendu", stored.DefaultWorkType?.Nom);
        // Reloading from storage proves the edit was saved and not only kept in memory.
        await SitesManager.LoadSitesAsync();
        Assert.Equal("voix@clinique.example", SitesManager.GetSites().Single(s => s.Id == site.Id).MSEVSLogin);
    }

    [Fact]
    public async Task Choose_the_active_site_from_the_flyout_for_the_next_dictations()
    {
        await app.EnsureSiteAsync();
        // The new site is inactive, so the flyout lists it with "( )".
        var other = new Site { Name = "Clinique Sud", ServerGuid = "sud", DefaultAuthor = new LoginUserInfo { LoginName = "pmartin" } };
        await SitesManager.AddSiteAsync(other);
        await app.WaitUntilAsync(() => app.Host.DescribeShell().Contains("  ( ) Clinique Sud (pmartin)"));

        // The flyout items expose their menu item through a MenuItem property, read here by
        // reflection. Running the Sud item's command activates that site.
        await app.Ui(() => app.Host.Shell.Items.Select(i => i.GetType().GetProperty("MenuItem")?.GetValue(i)).OfType<SiteMenuItem>().Single(m => m.Tag.Name == "Clinique Sud").Command.Execute(null));
        await app.WaitUntilAsync(() => app.Host.DescribeShell().Contains("  (*) Clinique Sud (pmartin)"));
        // The flyout has exactly one radio line per stored site.
        Assert.Equal(SitesManager.GetSites().Count, await app.Ui(() => app.Host.DescribeShell().Count(l => l.StartsWith("  ("))));

        // The activation survives a reload from storage.
        await SitesManager.LoadSitesAsync();
        Assert.Equal("Clinique Sud", SitesManager.GetActiveSite()?.Name);
        var list = await app.ShowFlyoutItemAsync<DictationsPage>(0);
        await app.Click(list, "AddDictationButton");
        var creation = await app.WaitForPageAsync<DictationCreationPage>();
        Assert.Equal("Clinique Sud", await app.Ui(() => creation.FindByName<Label>("SiteNameLabel").Text));
        await app.Click(creation, "ValidateButton");
        await app.WaitForPageAsync<DictationEditorPage>();
        // The new dictation takes its author from the active site's DefaultAuthor.
        Assert.Equal("pmartin", DictationsManager.GetDictations().First().AuthorUserLogon);

        // Switches back to the site imported with guid-nord so the Sud site is not left active for
        // the other tests.
        await SitesManager.SetActiveSite(SitesManager.GetSites().First(s => s.ServerGuid == "guid-nord"));
        await app.ShowFlyoutItemAsync<DictationsPage>(0);
    }

    [Fact]
    public async Task A_configuration_opened_with_the_app_or_scanned_is_imported_and_a_broken_one_refused()
    {
        var file = Path.Combine(app.DataFolder, "sud.vpconf");
        // A renamed copy of the catalogue with its own guid, so it cannot be confused with the
        // earlier import.
        File.WriteAllText(file, Vpconf.Replace("Clinique Nord", "Clinique Ouest").Replace("guid-nord", "guid-ouest"));
        // Simulates Android opening the file with the app through a view intent. Creating the
        // activity reads the file text into App.IncomingVPConf.
        await app.Ui(() => new MainActivity { Intent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(file)) }.PerformCreate());
        Assert.Equal(File.ReadAllText(file), App.IncomingVPConf);

        var sites = await app.ShowFlyoutItemAsync<SitesPage>(1);
        await app.Click(sites, "AddSiteButton");
        var editor = await app.WaitForPageAsync<SiteEditorPage>();
        await app.WaitUntilAsync(() => editor.FindByName<Entry>("NameEntry").Text == "Clinique Ouest");
        // The editor consumes the pending configuration and clears it, so the next add starts
        // empty.
        Assert.Null(App.IncomingVPConf);

        // The scan reads its code from ALREBEX_CAMERA_CODE. A truncated catalogue is rejected with
        // an error alert and leaves the fields as they were.
        Environment.SetEnvironmentVariable("ALREBEX_CAMERA_CODE", "<Catalogue><Configuration>");
        await app.Click(editor, "ScanButton");
        await app.WaitUntilAsync(() => app.Host.Alerts.Any(a => a.StartsWith("Erreur : Configuration invalide")));
        Assert.Equal("Clinique Ouest", await app.Ui(() => editor.FindByName<Entry>("NameEntry").Text));

        Environment.SetEnvironmentVariable("ALREBEX_CAMERA_CODE", Vpconf.Replace("Clinique Nord", "Clinique Est"));
        await app.Click(editor, "ScanButton");
        await app.WaitUntilAsync(() => editor.FindByName<Entry>("NameEntry").Text == "Clinique Est");
        // The variable is cleared so no later scan picks up this code.
        Environment.SetEnvironmentVariable("ALREBEX_CAMERA_CODE", null);
        await app.Click(editor, "CancelButton");
    }

    [Fact]
    public void Imported_catalogue_sets_roles_defaults_topics_and_rights()
    {
        // The prior default author is not in the catalogue and the prior default recipient is, so
        // the import treats the two defaults differently.
        var site = new Site { Name = "Avant", ServerGuid = "g", DefaultAuthor = new LoginUserInfo { LoginName = "ancien" }, DefaultRecipient = new LoginUserInfo { LoginName = "mlefort" } };
        var file = Path.Combine(app.DataFolder, "regles.vpconf");
        // Three changes are made to the catalogue: CanEditServerName is written with a capital T,
        // the delivery type becomes SMTP, and "Compte rendu" is added a second time at the front
        // of the worktypes.
        File.WriteAllText(file, Vpconf
            .Replace("<CanEditServerName>true", "<CanEditServerName>True")
            .Replace("<TypeOfDelivery>EXC", "<TypeOfDelivery>SMTP")
            .Replace("<Worktypes>", "<Worktypes><Worktype><Nom>Compte rendu</Nom></Worktype>"));
        var catalogue = Catalogue.Parse(File.ReadAllText(file));

        site.ImportCatalogueProperties(catalogue);

        // Users are split by Role and keep the catalogue's order.
        Assert.Equal(["jdupont", "pmartin"], site.AuthorsList.Select(a => a.LoginName));
        Assert.Equal(["sec-radio", "sec-cardio", "mlefort"], site.RecipientsList.Select(a => a.LoginName));
        // The unknown previous author is replaced by the first author listed.
        Assert.Equal("jdupont", site.DefaultAuthor?.LoginName);
        // A default recipient still found in the catalogue is kept.
        Assert.Equal("mlefort", site.DefaultRecipient?.LoginName);
        // The duplicate worktype appears once, in first-seen order, and the first topic becomes
        // the default.
        Assert.Equal(["Compte rendu", "Courrier"], site.TopicsList);
        Assert.Equal("Compte rendu", site.DefaultTopic);
        // SMTP delivery still yields the MSExchange connection mode.
        Assert.Equal(Site.ConnectionModes.MSExchange, site.ConnectionMode);
        // "True" with a capital letter reads as false, while the lowercase "true" values give true
        // for the other two rights.
        Assert.False(site.CanEditName);
        Assert.True(site.CanEditProperties && site.ShowProperties);
        // The catalogue name overwrites the site's own name, even though CanEditName is false.
        Assert.Equal("Clinique Nord", site.Name);

        // A recipient no longer listed gives way to the first service, by name.
        site.DefaultRecipient = new LoginUserInfo { LoginName = "parti" };
        site.ImportCatalogueProperties(catalogue);
        Assert.Equal("sec-cardio", site.DefaultRecipient?.LoginName);
    }
}
