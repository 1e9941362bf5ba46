/*
 * Keeps the site list and the settings in memory, backed by JSON files that DataController reads
 * and writes. Every change to the sites writes the whole list and then raises SitesUpdated, so
 * listeners see data that is already saved; loading raises it too. Settings are read once, and
 * when the file is missing, defaults are saved in its place.
 */
using AlreBex.Objects;
using AlreBex.Services.Data;

namespace AlreBex.Services
{
    /// <summary>
    /// The sites, kept in sites.json; one of them is the active site.
    /// </summary>
    public static class SitesManager
    {
        private const string SitesFileName = "sites.json";
        private static List<Site> sites = [];

        public static event Action? SitesUpdated;

        public static async Task LoadSitesAsync()
        {
            sites = DataController.GetFromAppDataSites(SitesFileName) ?? [];
            SitesUpdated?.Invoke();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Returns a copy of the list, so callers cannot add or remove stored sites, but the Site
        /// objects in it are shared.
        /// </summary>
        public static List<Site> GetSites() => sites.ToList();

        public static Site? GetActiveSite() => sites.FirstOrDefault(s => s.IsActive);

        public static async Task AddSiteAsync(Site site)
        {
            sites.Add(site);
            await SaveAsync();
        }

        /// <summary>
        /// Replaces the stored site of the same Id.
        /// </summary>
        public static async Task UpdateSiteAsync(Site site)
        {
            var index = sites.FindIndex(s => s.Id == site.Id);
            // A site whose Id is not stored is ignored: nothing is saved and no event fires.
            if (index < 0)
            {
                return;
            }
            sites[index] = site;
            await SaveAsync();
        }

        public static async Task SetActiveSite(Site site)
        {
            foreach (var s in sites)
            {
                // Sets every flag, so afterwards only sites with that Id are active. An Id that is
                // not in the list leaves no site active.
                s.IsActive = s.Id == site.Id;
            }
            await SaveAsync();
        }

        private static async Task SaveAsync()
        {
            await DataController.SaveInAppDataSites(SitesFileName, sites);
            SitesUpdated?.Invoke();
        }
    }

    /// <summary>
    /// The application's settings, kept in settings.json.
    /// </summary>
    public static class SettingsManager
    {
        private const string SettingsFileName = "settings.json";

        public static Settings Settings { get; private set; } = new();

        public static async Task LoadSettingsAsync()
        {
            var settings = DataController.GetFromAppDataSettings(SettingsFileName);
            if (settings == null)
            {
                settings = new Settings();
                await DataController.SaveInAppDataSettings(SettingsFileName, settings);
            }
            Settings = settings;
            // DebugMode is copied into App when the settings load.
            App.DebugMode = settings.DebugMode;
        }
    }
}
