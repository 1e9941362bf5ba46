/*
 * Builds the app's flyout shell: it registers navigation routes, shows localized titles, the
 * version and deployment channel, and toggles between light and dark themes. It also keeps one
 * flyout menu item per site from SitesManager. When the shell appears, and whenever SitesUpdated
 * fires, RefreshSiteListAsync removes the site items it added earlier, then LoadSiteListAsync adds
 * a fresh item per site. Selecting an item makes that site active, and each site's PropertyChanged
 * updates its icon. The siteMenuItems list and the refreshingSiteList flag are shared between
 * these refresh calls.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using AlreBex.Helpers;
using AlreBex.Services;
using AlreBex.Views;
using AlreBex.Objects;
using AlreBex.Objects.Configuration;

namespace AlreBex;


[XamlFilePath("AppShell.xaml")]
public partial class AppShell
{
    /// <summary>
    /// Holds only the site menu items added by LoadSiteListAsync, so a refresh can remove exactly
    /// those from Items and leave the other shell items in place.
    /// </summary>
    private ObservableCollection<SiteMenuItem> siteMenuItems = [];

    public AppShell()
    {
        InitializeComponent();
        // Routes and the SitesUpdated handler are set up before UpdateTitles sets the first
        // localized titles.
        LoadRouting();
        LoadEventHandlers();

        // Enregistrer les routes pour la navigation
        Routing.RegisterRoute("home", typeof(DictationsPage));
        Routing.RegisterRoute("settings", typeof(SettingsPage));
        Routing.RegisterRoute("login", typeof(SitesPage));

        // Subscribe to language changes for dynamic title updates
        LocalizationService.Instance.LanguageChanged += OnLanguageChanged;

        UpdateTitles();
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        UpdateTitles();
    }

    private void UpdateTitles()
    {
        // Titles are looked up by key, at construction and again on every LanguageChanged event.
        SitesItem.Title = Strings.Instance["ChangeSite"];
        DictationItem.Title = Strings.Instance["Home"];
        SettingsItem.Text = Strings.Instance["Settings"];
    }

    private async void OnLoginClicked(object? sender, EventArgs e)
    {
        // The leading "//" makes this an absolute route, so it replaces the navigation stack
        // instead of pushing onto it.
        await Shell.Current.GoToAsync("//login");
    }

    private async void OnSiteSelectionClicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("//login");
    }

    /// <summary>
    /// The flyout's heading above the site list.
    /// </summary>
    private object LoadDataTemplate()
    {
        var grid = new Grid();
        // A 1-unit-high label whose theme-dependent background colour acts as a horizontal rule.
        var separator = new Label { HeightRequest = 1, Margin = new Thickness(12, 5, 12, 5), VerticalOptions = LayoutOptions.Start };
        separator.SetAppTheme<object>(VisualElement.BackgroundColorProperty, FindResource("LightBorderColor"), FindResource("DarkBorderColor"));
        var title = new Label { Text = "Site actif :", BackgroundColor = Colors.Transparent, FontSize = 14, HorizontalTextAlignment = TextAlignment.Start, Margin = new Thickness(12, 15, 0, 5) };
        title.SetAppTheme<object>(Label.TextColorProperty, FindResource("LightTextSecondaryColor"), FindResource("DarkTextSecondaryColor"));
        grid.Children.Add(separator);
        grid.Children.Add(title);
        return grid;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        LoadUI();
        LoadSitesOnStart();
    }

    private void LoadUI()
    {
        VersionNumber.Text = AppInfo.VersionString;
        // Any channel value not listed falls back to "Inconnu".
        VersionChannel.Text = App.CurrentDeploymentChannel switch
        {
            App.DeploymentChannels.Release => "Release",
            App.DeploymentChannels.Beta => "Bêta",
            App.DeploymentChannels.Alpha => "Alpha",
            _ => "Inconnu"
        };
        // Alpha, Beta and unknown channels are shown in red.
        if (App.CurrentDeploymentChannel != App.DeploymentChannels.Release)
        {
            VersionChannel.TextColor = Colors.Red;
        }
    }

    private void Shell_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {

    }

    private async void OnSettingsClicked(object sender, EventArgs e)
    {
        // Skipping navigation when already on the page avoids pushing a duplicate; the flyout
        // closes in either case.
        if (Shell.Current.CurrentPage is not SettingsPage)
        {
            await Shell.Current.GoToAsync("SettingsPage");
        }
        Shell.Current.FlyoutIsPresented = false;
    }

    private async void OnAboutItemClicked(object sender, EventArgs e)
    {
        if (Shell.Current.CurrentPage is not AboutPage)
        {
            await Shell.Current.GoToAsync("AboutPage");
        }
        Shell.Current.FlyoutIsPresented = false;
    }

    public void Handle_ModeChange(object sender, EventArgs e)
    {
        if (Application.Current == null)
        {
            return;
        }

        // Flips relative to RequestedTheme: Light becomes Dark, and anything else becomes Light.
        // The choice is stored as an int and also applied to the system bars.
        Application.Current.UserAppTheme = Application.Current.RequestedTheme == AppTheme.Light ? AppTheme.Dark : AppTheme.Light;
        Preferences.Set("AppTheme", (int)Application.Current.UserAppTheme);
        MainActivity.ApplySystemBarTheme(Application.Current.UserAppTheme);
    }

    private void LoadSitesOnStart()
    {
        // The returned Task is not awaited, so OnAppearing does not wait for the list.
        RefreshSiteListAsync();
    }

    public void LoadSiteList()
    {
         _ = LoadSiteListAsync();
    }

    private async Task LoadSiteListAsync()
    {
        // Yields so the caller continues before the loop starts building items.
        await Task.Yield(); // libère l’UI thread
        foreach (var site in SitesManager.GetSites())
        {
            
            var siteIcon = GetSiteIcon(site);
            siteIcon.SetAppThemeColor(FontImageSource.ColorProperty, ColorsHelper.LightTextPrimaryColor, ColorsHelper.DarkTextPrimaryColor);


            // Text reads like "Name (login)"; with no DefaultAuthor it becomes "Name ()". The
            // command captures this loop's site.
            var menuItem = new SiteMenuItem
            {
                Tag = site,
                Text = site.Name + " (" + site.DefaultAuthor?.LoginName + ")",
                IconImageSource = siteIcon,
                StyleClass = ["MenuItemLayoutStyle"],
                Command = new Command(() => OnSiteSelected(site))
            };

            // Items and siteMenuItems are UI-bound, so both additions are queued on the main
            // thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Items.Add(menuItem);
                siteMenuItems.Add(menuItem);
            });

            // surveille les changements
            site.PropertyChanged += (_, __) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    menuItem.IconImageSource = GetSiteIcon(site);
                });
            };
        }
    }

    private async void OnSiteSelected(Site site)
    {
        await SitesManager.SetActiveSite(site);
        // The flyout closes only after the active site has been set.
        FlyoutIsPresented = false;
    }

    private void RefreshSiteList()
    {
        _ = RefreshSiteListAsync();
    }

    private bool refreshingSiteList = false;

    public async Task RefreshSiteListAsync()
    {
        // The flag serializes refreshes: a second caller polls every 100 ms until the running
        // refresh clears it.
        while (refreshingSiteList)
        {
            await Task.Delay(100);
        }
        refreshingSiteList = true;

        try
        {
            foreach (var mi in siteMenuItems)
            {
                // retirer sur le thread UI
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Each menu item is removed through its parent ShellItem, the element that
                    // Items actually holds.
                    Items.Remove((ShellItem)mi.Parent!);
                });
            }

            MainThread.BeginInvokeOnMainThread(() =>
                {
                    siteMenuItems.Clear();
                });
        }
        catch { }

        // The list is rebuilt only after the removals have been queued.
        await LoadSiteListAsync();

        refreshingSiteList = false;
    }


    private ImageSource GetSiteIcon(Site site)
    {
        // Active and inactive sites differ in both font family and glyph.
        return new FontImageSource
        {
            FontFamily = site.IsActive ? "FAS" : "FAR",
            Glyph = site.IsActive ? "\uf058" : "\uf111"
        };
    }

    private void LoadRouting()
    {
        Routing.RegisterRoute(nameof(DictationCreationPage), typeof(DictationCreationPage));
        Routing.RegisterRoute(nameof(DictationEditorPage), typeof(DictationEditorPage));
        Routing.RegisterRoute(nameof(SettingsPage), typeof(SettingsPage));
        Routing.RegisterRoute(nameof(SiteEditorPage), typeof(SiteEditorPage));
        Routing.RegisterRoute(nameof(AboutPage), typeof(AboutPage));
    }

    private void LoadEventHandlers()
    {
        // Every SitesUpdated event triggers a full rebuild of the site list.
        SitesManager.SitesUpdated += RefreshSiteList;
    }
}
