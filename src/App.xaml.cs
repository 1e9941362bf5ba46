/*
 * Starts the app by restoring the saved theme, loading settings, sites and dictations with
 * background send and purge loops, and building the shell. It requests microphone and camera
 * access on start and keeps incoming configuration text in a static field.
 */
using AlreBex.Services;
using AlreBex.Services.Data;

namespace AlreBex;

public partial class App : Microsoft.Maui.Controls.Application
{

    public static DeploymentChannels CurrentDeploymentChannel = DeploymentChannels.Release;
    public static bool DebugMode = false;

    /// <summary>
    /// Set true only after every load step has finished and both loops have started; the
    /// constructor does not wait for this.
    /// </summary>
    public static bool IsLoaded = false;

    public App()
	{
		LoadAppTheme();

        LoadData();

        InitializeComponent();
        MainPage = new AppShell();
    }

    protected override void OnStart()
    {
        CheckPermissions();
    }

    protected override void OnSleep()
    {
    }

    protected override void OnResume()
    {
    }

    public enum DeploymentChannels
    {
        Alpha,
        Beta,
        Release
    }


    private void LoadAppTheme()
    {
        if (Application.Current is null)
            return;

        // Load the last selected theme
        try
        {
            // The theme is stored as its integer value, and Light is used when nothing is saved.
            Application.Current.UserAppTheme = (AppTheme)Preferences.Get("AppTheme", (int)AppTheme.Light);
        }
        catch(Exception e)
        {
            Console.WriteLine("Impossible de charger le dernier thème utilisé : " + e.Message);
            Application.Current.UserAppTheme = AppTheme.Light;
        }

       
        MainActivity.ApplySystemBarTheme(Application.Current.UserAppTheme);

    }


    private async Task LoadData()
    {
        DataController.PrepareStorage();

        // Each load runs after the previous one completes.
        await SettingsManager.LoadSettingsAsync();

        await SitesManager.LoadSitesAsync();

        await DictationsManager.LoadDictationsAsync();
        // Started only after the dictations have loaded.
        DictationsManager.StartAutoSendLoop(TimeSpan.FromMinutes(3));

        DictationsManager.StartAutoPurgeLoop(TimeSpan.FromHours(1));

        IsLoaded = true;
    }

    

    private async Task<bool> CheckPermissions()
    {

        await PermissionsController.GetMicrophoneAsync();
        await PermissionsController.GetCameraAsync();

        // Always true, because the permission results are not inspected.
        return true;

    }

    public static string IncomingVPConf = null;

    public void HandleVpconf(string contenu, string chemin)
    {
        Console.WriteLine("HandleVpconf : " + contenu + " - " + chemin);
        // Only the content is kept, and the path is just logged.
        IncomingVPConf = contenu;
    }

   
}
