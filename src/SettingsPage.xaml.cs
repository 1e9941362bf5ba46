/*
 * Backs the settings screen, which keeps the recording format and purge delay in Preferences and
 * offers debugging actions. The constructor fills the controls from stored values and shows the
 * debugging section only when App.DebugMode is set. The purge delay is capped at 365 while typing,
 * but it is floored at 1 and saved only when the entry loses focus. Each debugging action reports
 * success or the exception message in an alert, so a failure never leaves the handler unobserved.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using AlreBex.Services;
using AlreBex.Services.Data;

namespace AlreBex
{
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();

            // The format is stored as an int and the delay as a string, so reads and writes must
            // keep these types per key.
            FormatPicker.SelectedIndex = Preferences.Get("RecordingFormat", 0);
            PurgeDelayEntry.Text = Preferences.Get("PurgeDelay", "30");

            if (App.DebugMode)
            {
                DebuggingSettings.IsVisible = true;
            }
            else
            {
                DebuggingSettings.IsVisible = false;
            }
        }

        private void OnFormatChanged(object sender, EventArgs e)
        {
            // A negative index means nothing is selected; restoring the stored index keeps the
            // picker and the preference in step.
            if (FormatPicker.SelectedIndex < 0)
            {
                FormatPicker.SelectedIndex = Preferences.Get("RecordingFormat", 0);
            } else
            {
                Preferences.Set("RecordingFormat", FormatPicker.SelectedIndex);
            }
        }

        private void OnPurgeDelayChanged(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse(e.NewTextValue, out int number))
            {
                // Only the upper cap applies while typing, so a partly typed value is not forced
                // up to 1; setting the text raises this event again, and "365" passes unchanged.
                if (number > 365)
                {
                    PurgeDelayEntry.Text = "365";
                }
            }
        }

        private void PurgeDelayEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (int.TryParse(PurgeDelayEntry.Text, out int number))
            {
                // For example, "0" becomes 1 and "500" becomes 365 before being saved.
                if (number < 1)
                {
                    number = 1;
                    PurgeDelayEntry.Text = "1";
                }
                else if (number > 365)
                {
                    number = 365;
                    PurgeDelayEntry.Text = "365";
                }

                Preferences.Set("PurgeDelay", number.ToString());
            } else
            {
                PurgeDelayEntry.Text = "30";
                // Non-numeric text reverts to the saved delay, or to "30" if none was ever saved.
                PurgeDelayEntry.Text = Preferences.Get("PurgeDelay", "30");
            }
        }

        private async void DebugCleanCacheButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                DataController.EmptyDirectoryFromCache(null);
                await DisplayAlert("Succès", "Cache nettoyé", "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erreur", $"Cache non nettoyé : {ex.Message}", "OK");
            }
        }

        private async void DebugCleanAppDataButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                DataController.EmptyDirectoryFromAppData(null);
                await DisplayAlert("Succès", "Données nettoyées", "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erreur", $"Données non nettoyées : {ex.Message}", "OK");
            }
        }

        private async void DebugCleanDictationButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                await DictationsManager.RemoveAllDictationsAsync();
                await DisplayAlert("Succès", "Dictées nettoyées", "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erreur", $"Dictées non nettoyées : {ex.Message}", "OK");
            }
        }

        private async void ShowDataTreeButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                string cachePath = FileSystem.CacheDirectory;
                string appDataPath = FileSystem.AppDataDirectory;

                // Both trees go into one alert, the app data first and the cache after a blank
                // line.
                string tree = "> AppDataDirectory:\n";
                tree += DataController.GetFileTree(appDataPath, 1);

                tree += "\n\n> CacheDirectory:\n";
                tree += DataController.GetFileTree(cachePath, 1);

                await DisplayAlert("Arborescence stockage", tree, "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erreur", $"Impossible d'afficher l'arborescence : {ex.Message}", "OK");
            }
        }

    }
}
