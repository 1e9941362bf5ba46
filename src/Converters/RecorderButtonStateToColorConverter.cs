/*
 * Maps a recorder button's ButtonStateAndMicLevel to a color resource for one-way binding: the
 * Recording state gets the ErrorColor resource, and every other state gets DarkSecondaryColor.
 */
using AlreBex.Services;

namespace AlreBex.Converters
{
    public class RecorderButtonStateToColorConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ButtonStateAndMicLevel buttonStateAndLevel)
            {
                switch (buttonStateAndLevel.ButtonState)
                {
                    case ButtonState.Recording:
                        return AppResourceManager.GetColor("ErrorColor");

                    default: //from Idle or Loading or Playing
                        return AppResourceManager.GetColor("DarkSecondaryColor");
                }
            }

            // Reached when the bound value is not a ButtonStateAndMicLevel, including when it is
            // null.
            return AppResourceManager.GetColor("DarkSecondaryColor");
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
