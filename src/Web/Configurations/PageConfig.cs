namespace AlreBex.Web.Configurations
{
    /// <summary>
    /// The title and icon of each page of the admin.
    /// </summary>
    public static class PageConfig
    {
        public record Page(string PageTitle, string Icon);

        public static readonly Page Home = new("Accueil", "fas fa-home");
        public static readonly Page AdminMenu = new("Administration", "fas fa-screwdriver-wrench");
        public static readonly Page Workstack = new("Liste de travail", "fas fa-list-check");
        public static readonly Page FolderConfiguration = new("Configuration des dossiers", "fas fa-folder-gear");
        public static readonly Page Backup = new("Sauvegarde", "fas fa-database");
        public static readonly Page Dictations = new("Dictées", "fas fa-microphone");
        public static readonly Page ScriptExecution = new("Exécution de scripts", "fas fa-terminal");
    }
}
