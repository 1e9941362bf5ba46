/*
 * Value converters for XAML bindings: a millisecond length as a clock time, an inverted boolean, a
 * date as French text, and a job priority as a resource colour. Only the boolean converter
 * converts back; the others throw NotSupportedException.
 */
using System.Globalization;
using AlreBex.Objects;
using AlreBex.Services;

namespace AlreBex.Converters
{
    /// <summary>
    /// A length in milliseconds shown as mm:ss (HH:mm:ss from an hour on).
    /// </summary>
    public class MillisecondsToTimeSpanConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Null counts as 0 and gives "00:00"; 65000 gives "01:05" and 3725000 gives
            // "01:02:05".
            var time = TimeSpan.FromMilliseconds(System.Convert.ToDouble(value ?? 0, CultureInfo.InvariantCulture));
            return time.TotalHours >= 1 ? time.ToString(@"hh\:mm\:ss") : time.ToString(@"mm\:ss");
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class InverseBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Only an actual true gives false: false, null or any other value gives true, in both
        /// directions.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
    }

    /// <summary>
    /// A date shown in local time, the French way.
    /// </summary>
    public class DateTimeToLocalizedDateConverter : IValueConverter
    {
        /// <summary>
        /// Any value that is not a DateTime, null included, gives an empty string; the culture
        /// passed in is not used.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is DateTime date ? date.ToString("dd/MM/yyyy HH:mm", CultureInfo.GetCultureInfo("fr-FR")) : string.Empty;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// High priority in red, low in grey, normal in the theme's text colour.
    /// </summary>
    public class PriorityToColorConverter : IValueConverter
    {
        /// <summary>
        /// Normale, and any value not listed, null included, takes the text colour of the theme in
        /// use at the moment of conversion.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
        {
            Site.JobPriorities.Haute => AppResourceManager.GetColor("Red"),
            Site.JobPriorities.Faible => AppResourceManager.GetColor("Gray400"),
            _ => AppResourceManager.GetColor(Application.Current?.RequestedTheme == AppTheme.Dark ? "DarkTextPrimaryColor" : "LightTextPrimaryColor"),
        };

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
