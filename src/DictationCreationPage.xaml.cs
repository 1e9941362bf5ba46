/*
 * Collects an identifier, typed or scanned through a QR popup, and a title for a new dictation,
 * and hands them to whoever awaits WaitForResultAsync. The result travels through one
 * TaskCompletionSource: validate yields both entry texts, while cancel or the back button yields
 * (null, null). Each path disables the inputs. The default title is first built from the dictation
 * count, then replaced in OnAppearing by a stored counter.
 */
using CommunityToolkit.Maui.Views;
using System;

using AlreBex.Popups;
using AlreBex.Services;

namespace AlreBex;

public partial class DictationCreationPage : ContentPage
{
    /// <summary>
    /// Completed at most once, since later TrySetResult calls do nothing, so whichever of validate,
    /// cancel or back runs first decides the result.
    /// </summary>
    private TaskCompletionSource<(string? Ident, string? Title)> _tcs = new();

    public Task<(string? Ident, string? Title)> WaitForResultAsync()
    {
        return _tcs.Task;
    }

    public DictationCreationPage()
    {
        InitializeComponent();

        SiteNameLabel.Text = SitesManager.GetActiveSite()?.Name;

        // Titre par défaut
        var dictationCount = DictationsManager.GetDictations().Count;
        // OnAppearing later overwrites this with the stored counter value.
        JobTitleEntry.Text = $"Dictée {dictationCount}";
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        NavigationPage.SetHasNavigationBar(this, true);

        SiteNameLabel.Text = SitesManager.GetActiveSite()?.Name;

        var dictationCounter = Preferences.Get("DictationCounter", 0);
        // For example, a stored 9999 is reset to 0 and saved, giving "Dictée 0".
        if (dictationCounter >= 9999)
        {
            dictationCounter = 0;
            Preferences.Set("DictationCounter", dictationCounter);
        }

        // Titre par défaut
        JobTitleEntry.Text = $"Dictée {dictationCounter}";

        MainGrid.IsEnabled = true;
    }

    protected override bool OnBackButtonPressed()
    {
        IdentValueEntry.IsEnabled = false;
        JobTitleEntry.IsEnabled = false;

        // Reports back navigation as a cancellation before the page is popped.
        _tcs.TrySetResult((null, null));

        return base.OnBackButtonPressed();
    }

    private async void ScanButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            IdentValueEntry.Unfocus();
            JobTitleEntry.Unfocus();
        }
        catch { }

        var popup = new NativeQrScanPopup(false);

        // A dismissed popup or a non-string result becomes null, leaving the identifier unchanged.
        var result = await this.ShowPopupAsync(popup) as string;
        if (!string.IsNullOrEmpty(result))
        {
            try
            {
                Console.WriteLine($"Info : SiteEditorPage.OnQRScanClicked : QR code lu : {result}");
                IdentValueEntry.Text = result;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Erreur", $"Code barre invalide : {ex.Message}", "OK");
            }
        }
    }

    /// <summary>
    /// Valider l'identifiant et créer la dictée
    /// </summary>
    private void OnValidateClicked(object sender, EventArgs e)
    {
        IdentValueEntry.IsEnabled = false;
        JobTitleEntry.IsEnabled = false;
        MainGrid.IsEnabled = false;

        // Passes the raw texts, which may be null or empty; nothing is checked here.
        _tcs.TrySetResult((IdentValueEntry.Text, JobTitleEntry.Text));
    }
    /// <summary>
    /// Annuler l'ajout de la dictée
    /// </summary>
    private void OnCancelClicked(object sender, EventArgs e)
    {
        IdentValueEntry.IsEnabled = false;
        JobTitleEntry.IsEnabled = false;
        MainGrid.IsEnabled = false;

        _tcs.TrySetResult((null, null));
    }
}
