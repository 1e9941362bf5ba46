/*
 * Small shared helpers for the interface. The colour lookup yields Transparent when there is no
 * current application, no such key, or a value that is not a Color. The file also holds the button
 * states and a fixed French text table.
 */
namespace AlreBex.Services
{
    public static class AppResourceManager
    {
        /// <summary>
        /// A colour of the application's resources (Colors.xaml); transparent when unknown.
        /// </summary>
        public static Color GetColor(string key)
            => Application.Current?.Resources.TryGetValue(key, out var value) == true && value is Color color ? color : Colors.Transparent;
    }

    public enum ButtonState
    {
        Idle,
        Loading,
        Playing,
        Recording,
    }

    public class ButtonStateAndMicLevel
    {
        public ButtonState ButtonState { get; set; }
    }

    /// <summary>
    /// The interface's texts, in French.
    /// </summary>
    public class Strings
    {
        private static readonly Dictionary<string, string> texts = new()
        {
            ["Home"] = "Dictées",
            ["ChangeSite"] = "Sites et workflow",
            ["Settings"] = "Paramètres",
            ["Done"] = "Terminer",
            ["Start"] = "Démarrer",
        };

        public static Strings Instance { get; } = new();

        /// <summary>
        /// An unknown key returns itself, so asking for "Help" shows "Help" rather than failing.
        /// </summary>
        public string this[string key] => texts.TryGetValue(key, out var text) ? text : key;

        /// <summary>
        /// Both shortcuts read through the single Instance, so they use the same table as the
        /// indexer.
        /// </summary>
        public static string Done => Instance["Done"];
        public static string Start => Instance["Start"];
    }

    public class LocalizationService
    {
        public static LocalizationService Instance { get; } = new();

        public event EventHandler? LanguageChanged;
    }
}
