/*
 * Edits one site in two steps: this page covers the name and Exchange fields and can import a
 * configuration, then the workflow page follows. The page works on its own Site, either a new one
 * with a fresh ServerGuid or the result of Clone. KeepTypedValues copies the entries into that
 * site and LoadUI copies the site back into the entries, and they are paired around every import.
 * When the workflow page's close result is true, this page pops as well.
 */
using CommunityToolkit.Maui.Views;
using AlreBex.Objects;
using AlreBex.Popups;

namespace AlreBex;

/// <summary>
/// Adds a site (no site given) or edits one: its Exchange connection, then its configuration
/// imported from a .vpconf file opened with the app or a scanned QR code, then its workflow.
/// </summary>
public partial class SiteEditorPage : ContentPage
{
    private readonly Site site;
    private readonly bool isNewSite;

    /// <summary>
    /// A new site starts with an empty name and a freshly generated ServerGuid.
    /// </summary>
    public SiteEditorPage() : this(new Site { Name = string.Empty, ServerGuid = Guid.NewGuid().ToString() }, true)
    {
    }

    public SiteEditorPage(Site site) : this(site.Clone(), false)
    {
    }

    private SiteEditorPage(Site site, bool isNewSite)
    {
        InitializeComponent();
        this.site = site;
        this.isNewSite = isNewSite;
        Title = isNewSite ? "Nouveau site" : site.Name;
        LoadUI();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // A configuration file opened with the app is imported once.
        if (App.IncomingVPConf != null)
        {
            var configuration = App.IncomingVPConf;
            // Cleared before the import is awaited, so a later OnAppearing, such as on returning
            // from the workflow page, does not import the same file again.
            App.IncomingVPConf = null;
            await ImportConfigurationAsync(configuration);
        }
    }

    private void LoadUI()
    {
        NameEntry.Text = site.Name;
        // Whether fields can be edited comes from the site's own flags and is read again on every
        // LoadUI.
        NameEntry.IsEnabled = site.CanEditName;
        MSEURLEntry.Text = site.MSEURL;
        MSEDomainEntry.Text = site.MSEDomain;
        MSEEmailEntry.Text = site.MSEEmail;
        MSELoginEntry.Text = site.MSELogin;
        MSEPasswordEntry.Text = site.MSEPassword;
        MSEVSLoginEntry.Text = site.MSEVSLogin;
        PropertiesLayout.IsVisible = site.ShowProperties;
        PropertiesLayout.IsEnabled = site.CanEditProperties;
    }

    /// <summary>
    /// Reads the configuration and imports it into the site; text that is no configuration is
    /// refused and changes nothing.
    /// </summary>
    private async Task ImportConfigurationAsync(string configuration)
    {
        Catalogue catalogue;
        try
        {
            // A parse failure shows the reason and returns before the site is touched.
            catalogue = Catalogue.Parse(configuration);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Erreur", $"Configuration invalide : {ex.Message}", "OK");
            return;
        }

        // Saves what was typed first. Otherwise LoadUI after the import would overwrite unsaved
        // entries with the site's older values.
        KeepTypedValues();
        site.ImportCatalogueProperties(catalogue);
        LoadUI();
    }

    private void KeepTypedValues()
    {
        site.Name = NameEntry.Text?.Trim() ?? string.Empty;
        site.MSEURL = MSEURLEntry.Text?.Trim() ?? string.Empty;
        site.MSEDomain = MSEDomainEntry.Text?.Trim() ?? string.Empty;
        site.MSEEmail = MSEEmailEntry.Text?.Trim() ?? string.Empty;
        site.MSELogin = MSELoginEntry.Text?.Trim() ?? string.Empty;
        // The password alone is not trimmed, so spaces at either end of it are kept.
        site.MSEPassword = MSEPasswordEntry.Text ?? string.Empty;
        site.MSEVSLogin = MSEVSLoginEntry.Text?.Trim() ?? string.Empty;
    }

    private async void OnQRScanClicked(object sender, EventArgs e)
    {
        // Only a non-empty string result counts; a cancelled or empty scan changes nothing.
        if (await this.ShowPopupAsync(new NativeQrScanPopup(true)) is string result && !string.IsNullOrEmpty(result))
        {
            Console.WriteLine($"Info : SiteEditorPage.OnQRScanClicked : QR code lu : {result}");
            await ImportConfigurationAsync(result);
        }
    }

    private async void OnNextClicked(object sender, EventArgs e)
    {
        KeepTypedValues();
        // The name is checked after trimming, so a name made only of spaces is refused as well.
        if (string.IsNullOrEmpty(site.Name))
        {
            await DisplayAlert("Erreur", "Le nom du site est obligatoire", "OK");
            return;
        }

        var workflowEditor = new WorkflowEditorPage(site, isNewSite);
        await Navigation.PushAsync(workflowEditor);
        // Waits for the workflow page to close. A true result pops this page too; on false the
        // user is back here with the edits still in place.
        if (await workflowEditor.WaitForCloseAsync())
        {
            await Navigation.PopAsync();
        }
    }

    private async void OnCancelClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
