// Stand-in for the Android members MainActivity uses: Bundle, Uri, Intent, Color, Window, the
// activity and its MauiAppCompatActivity base.
namespace Android.OS
{
    public class Bundle : Java.Lang.Object;
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        public string? Path { get; private init; }

        /// <summary>
        /// Parse in this stub keeps only a path and throws on a relative string that System.Uri
        /// rejects, whereas Android's Uri.parse keeps the whole string without validating it.
        /// </summary>
        public static Uri Parse(string uriString)
            => new() { Path = System.IO.Path.IsPathRooted(uriString) ? uriString : new System.Uri(uriString).LocalPath };
    }
}

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";

        public Intent(string action, Android.Net.Uri? data = null)
        {
            Action = action;
            Data = data;
        }

        public string? Action { get; set; }
        public Android.Net.Uri? Data { get; set; }
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(int Argb)
    {
        public static Color ParseColor(string colorString) =>
            new(unchecked((int)Convert.ToUInt32(colorString.TrimStart('#').PadLeft(8, 'F'), 16)));
    }
}

namespace Android.Views
{
    // No bars are drawn here: the colours set are not shown.
    public class Window : Java.Lang.Object
    {
        public void SetStatusBarColor(Android.Graphics.Color color)
        {
        }

        public void SetNavigationBarColor(Android.Graphics.Color color)
        {
        }
    }
}

namespace Android.App
{
    public class Activity : Java.Lang.Object
    {
        public Android.Content.Intent? Intent { get; set; }
        public Android.Views.Window Window { get; } = new();

        protected virtual void OnCreate(Android.OS.Bundle? savedInstanceState)
        {
        }

        /// <summary>
        /// What Android does when it starts the activity.
        /// </summary>
        public void PerformCreate(Android.OS.Bundle? savedInstanceState = null) => OnCreate(savedInstanceState);
    }
}

namespace Microsoft.Maui
{
    public class MauiAppCompatActivity : Android.App.Activity;
}
