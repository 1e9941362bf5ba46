using Android.App;
using Android.Content;
using Android.OS;

namespace AlreBex;

/// <summary>
/// The app's Android activity. Opened with a .vpconf file, it hands the file's content to the app.
/// </summary>
public class MainActivity : MauiAppCompatActivity
{
    public static MainActivity? Current { get; private set; }

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        Current = this;
        ApplySystemBarTheme(Microsoft.Maui.Controls.Application.Current?.UserAppTheme ?? AppTheme.Light);
        HandleIntent(Intent);
    }

    private static void HandleIntent(Intent? intent)
    {
        var path = intent?.Data?.Path;
        if (intent?.Action != Intent.ActionView || path == null || !path.EndsWith(".vpconf", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        try
        {
            (Microsoft.Maui.Controls.Application.Current as App)?.HandleVpconf(File.ReadAllText(path), path);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Impossible de lire la configuration : " + ex.Message);
        }
    }

    /// <summary>
    /// Colours the status and navigation bars after the theme; nothing to do before the activity
    /// exists.
    /// </summary>
    public static void ApplySystemBarTheme(AppTheme theme)
    {
        var window = Current?.Window;
        if (window == null)
        {
            return;
        }

        var dark = theme == AppTheme.Dark;
        window.SetStatusBarColor(Android.Graphics.Color.ParseColor(dark ? "#1F1F1F" : "#385992"));
        window.SetNavigationBarColor(Android.Graphics.Color.ParseColor(dark ? "#1F1F1F" : "#E0E0E0"));
    }
}
