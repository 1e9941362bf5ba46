/*
 * Picks the recorder button's caption from a ButtonStateAndMicLevel: Strings.Done while Playing or
 * Recording, and Strings.Start for any other state.
 */
using AlreBex.Services;

namespace AlreBex.Converters
{
    public class RecorderButtonStateToLabelConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ButtonStateAndMicLevel buttonStateAndLevel)
            {
                switch (buttonStateAndLevel.ButtonState)
                {
                    case ButtonState.Playing: return Strings.Done;
                    case ButtonState.Recording: return Strings.Done;
                    default:
                        return Strings.Start;
                }
            }

            // A null value, or a value of any other type, also shows Strings.Start.
            return Strings.Start;
        }

        /// <summary>
        /// Conversion is one-way, so ConvertBack always throws NotSupportedException.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
