using AlreBex.Pages;
using AlreBex.Services;

namespace AlreBex
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            // Must run first, since UpdateTitles sets titles on the items this creates.
            InitializeComponent();

            // Enregistrer les routes pour la navigation
            Routing.RegisterRoute("home", typeof(HomePage));
            Routing.RegisterRoute("chat", typeof(ChatPage));
            Routing.RegisterRoute("settings", typeof(SettingsPage));
            Routing.RegisterRoute("success", typeof(SuccessPage));
            Routing.RegisterRoute("login", typeof(LoginPage));
            
            // Subscribe to language changes for dynamic title updates
            LocalizationService.Instance.LanguageChanged += OnLanguageChanged;
            
            // Sets titles once for the current language; later changes come through
            // LanguageChanged.
            UpdateTitles();
        }

        private void OnLanguageChanged(object? sender, EventArgs e)
        {
            UpdateTitles();
        }

        private void UpdateTitles()
        {
            LoginItem.Title = Strings.Instance["Close"];
            
            SiteSelectionItem.Title = Strings.Instance["ChangeSite"];
            HomeItem.Title = Strings.Instance["Home"];
            ChatItem.Title = Strings.Instance["AIAssistant"];
            SettingsItem.Title = Strings.Instance["Settings"];
        }

        private async void OnLoginClicked(object? sender, EventArgs e)
        {
            // The leading // makes this an absolute route, replacing the navigation stack.
            await Shell.Current.GoToAsync("//login");
        }

        private async void OnSiteSelectionClicked(object? sender, EventArgs e)
        {
            // The site is chosen on the login page, so this shares its route.
            await Shell.Current.GoToAsync("//login");
        }
    }
}
