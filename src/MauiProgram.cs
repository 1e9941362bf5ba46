/*
 * Builds the MAUI app with App as its root and registers the font files under the aliases that
 * styles and XAML use to name them.
 */
namespace AlreBex;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemiBold");
                fonts.AddFont("OpenSans-Bold.ttf", "OpenSansBold");
                fonts.AddFont("OpenSans-Italic.ttf", "OpenSansItalic");
                // The aliases are what FontFamily values refer to; each file name must match a
                // font file packaged with the app.
                fonts.AddFont("fa-solid-900.ttf", "FAS");
                fonts.AddFont("fa-regular-400.ttf", "FAR");
                fonts.AddFont("FontNoice.ttf", "FontNoice");
            });

        return builder.Build();
    }
}
