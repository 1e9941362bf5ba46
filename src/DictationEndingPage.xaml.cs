/*
 * Shows a copy of a dictation so the user can edit its identifier, title, priority, recipient,
 * type and topic, then reports their choice to whoever awaits WaitForResultAsync. The constructor
 * clones the dictation and queues LoadUI, which fills the controls. Later control events write
 * straight into the clone. Every exit path (send, interrupt, confirmed abandon, cancel, hardware
 * back) calls TrySetResult on one shared completion source, so only the first of them decides the
 * result. Send and Interrupt return the edited clone, while the other paths return a null
 * dictation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using AlreBex.Helpers;
using AlreBex.Objects;
using AlreBex.Popups;
using AlreBex.Services.Data;

namespace AlreBex;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DictationEndingPage : ContentPage
{
    public enum DictationEndingPageResult
    {
        None,
        Send,
        Interrupt,
        Abandon,
    }

    private readonly Dictation dictation;
    /// <summary>
    /// Completes at most once; TrySetResult makes any later button press a no-op instead of
    /// throwing. A null dictation in the tuple means the caller gets no edited copy back.
    /// </summary>
    private readonly TaskCompletionSource<(Dictation, DictationEndingPageResult?)> _tcs = new();
    public Task<(Dictation, DictationEndingPageResult?)> WaitForResultAsync() => _tcs.Task;

    /// <summary>
    /// The constructor always overwrites this default. It chooses the abandon button's wording and
    /// colour and the confirmation message.
    /// </summary>
    private bool isNewDictation = true;
    public DictationEndingPage(Dictation dictation, bool isNewDictation)
	{
		InitializeComponent();

        //Clone the dictation which could be the one from the service
        this.dictation = dictation.Clone();
        this.isNewDictation = isNewDictation;

        //Load the UI
        MainThread.BeginInvokeOnMainThread(LoadUI);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        SiteNameLabel.Text = dictation.SiteName;
        NavigationPage.SetHasNavigationBar(this, true);
    }

    protected override bool OnBackButtonPressed()
    {
        // Reports the same result as Cancel, then lets the default back navigation proceed.
        _tcs.TrySetResult((null, null));
        return base.OnBackButtonPressed();
    }

    private void LoadUI()
    {
        //Si le fichier n'existe pas on cache le bouton d'envoi et désactive
        string filePath = System.IO.Path.Combine(DataController.CacheAudioServiceDirectory, "dictation.wav");
        // Without a cached dictation.wav there is nothing to send, so the send button is hidden
        // and disabled and the alternative button is shown.
        if (!System.IO.File.Exists(filePath))
        {
            SendButton.IsVisible = SendButton.IsEnabled = false;
            NotSendButton.IsVisible = true;
        }

        //Load values
        IdentValueEntry.Text = dictation.IdentValue;
        JobTitleEntry.Text = dictation.JobTitle;
        // Only Haute checks the box; every other priority shows unchecked.
        JobPriorityCheckBox.IsChecked = dictation.JobPriority == Site.JobPriorities.Haute;

        //Load pickers
        AuteurPicker.ItemsSource = dictation.Site?.AuthorsList;
        DestinatairePicker.ItemsSource =
            dictation.Site?.RecipientsList?
            .OrderBy(x => x.ToOrderingString())?
            .ToList();

        //DictationType is Dictée numérique et Reconnaissance vocale but the value is 0 and 1
        DictationTypePicker.ItemsSource = new List<string> { "Reconnaissance vocale", "Dictée numérique" };

        DictionnairePicker.ItemsSource =
            dictation.Site?.TopicsList?
            .OrderBy(x => x)
            .ToList();

        //Ensuite on sélectionne l'auteur, le destinataire
        try
        {
            // Matches by LoginName so the selected object is the list's own instance. If the
            // dictation's author is absent, it falls back to the site's default author; failures
            // are swallowed and leave no selection.
            AuteurPicker.SelectedItem =
                dictation.Site?.AuthorsList?.FirstOrDefault(x => x.LoginName == dictation.Author?.LoginName)
                ?? dictation.Site?.AuthorsList?.FirstOrDefault(x => x.LoginName == dictation.Site?.DefaultAuthor?.LoginName);
        }
        catch { }

        try
        {
            DestinatairePicker.SelectedItem = 
                dictation.Site?.RecipientsList?.FirstOrDefault(x => x.LoginName == dictation.Recipient?.LoginName)
                ?? dictation.Site?.RecipientsList?.FirstOrDefault(x => x.LoginName == dictation.Site?.DefaultRecipient?.LoginName);
        }
        catch { }

        try
        {
            // Relies on the enum's values equalling the positions in the list built above.
            DictationTypePicker.SelectedIndex = (int)dictation.DictationType;
        }
        catch { }

        try
        {
            // With no stored topic, the alphabetically first site topic is selected, which also
            // sets Topic and WorkType through OnDictionnaireChanged.
            DictionnairePicker.SelectedItem = 
                dictation.Topic ?? dictation.Site?.TopicsList?.OrderBy(x => x)?.FirstOrDefault();
        }
        catch { }

        if (isNewDictation)
        {
            AbandonButton.Text = "Abandonner la dictée";
            AbandonButton.Background = ColorsHelper.Red;
        }
        else
        {
            AbandonButton.Text = "Abandonner les modifications";
            AbandonButton.Background = ColorsHelper.Yellow;
        }
    }

    private void IdentValueEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        dictation.IdentValue = e.NewTextValue;
    }

    private async void ScanButton_Clicked(object sender, EventArgs e)
    {
        //Ouverture de la page de QR Codes
        // Popup configuration
        var customScanner = new NativeQrScanPopup(false);
        // Only a non-empty string result is used. Setting the entry's Text fires
        // IdentValueEntry_TextChanged, which stores the scanned value in the dictation.
        if (await this.ShowPopupAsync(customScanner) is string result)
        {
            //Si ouverture OK et valeur recueillie OK
            if (!string.IsNullOrEmpty(result))
            {
                try
                {
                    Console.WriteLine($"Info : SiteEditorPage.OnQRScanClicked : QR code lu : {result}");
                    //On remplit la valeur de l'identifiant
                    IdentValueEntry.Text = result;
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Erreur", $"Code barre invalide : {ex.Message}", "OK");
                }
            }
        }
    }

    private void JobTitleEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        dictation.JobTitle = e.NewTextValue;
    }

    private void JobPriorityCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Unchecking always writes Normale, even if the dictation held some other non-Haute
        // priority.
        dictation.JobPriority = e.Value ? Site.JobPriorities.Haute : Site.JobPriorities.Normale;
    }

    private void OnAuteurChanged(object sender, EventArgs e)
    {
        //Empty
    }

    private void OnDestinataireChanged(object sender, EventArgs e)
    {
        // A cleared selection (null) keeps the previously assigned recipient.
        var selectedRecipient = DestinatairePicker.SelectedItem as LoginUserInfo;
        if (selectedRecipient != null)
        {
            dictation.Recipient = selectedRecipient;
        }
    }

    private void OnDictationTypeChanged(object sender, EventArgs e)
    {
        // Index 1 gives DigitalDictation. Index 0, and -1 when nothing is selected, both leave
        // BatchModeRecognition.
        var dictationType = Site.DictationTypes.BatchModeRecognition;
        if (DictationTypePicker.SelectedIndex > 0)
        {
            switch (DictationTypePicker.SelectedIndex)
            {
                case 0: dictationType = Site.DictationTypes.BatchModeRecognition; break;
                case 1: dictationType = Site.DictationTypes.DigitalDictation; break;
                default: break;
            }
        }
        dictation.DictationType = dictationType;
    }

    private void OnDictionnaireChanged(object sender, EventArgs e)
    {
        if (DictionnairePicker.SelectedItem is string selectedTopic)
        {
            dictation.Topic = selectedTopic;
            // Finds the work type whose Nom equals the topic; with no match, or no list, an empty
            // new instance is stored instead.
            dictation.WorkType =
                dictation.Site?.WorktypesList?
                .FirstOrDefault(x => x.Nom == selectedTopic)
                ?? new();
        }
    }

    private void SendButton_Clicked(object sender, EventArgs e)
    {
        _tcs.TrySetResult((dictation, DictationEndingPageResult.Send));
    }

    private void InterruptButton_Clicked(object sender, EventArgs e)
    {
        _tcs.TrySetResult((dictation, DictationEndingPageResult.Interrupt));
    }

    private async void AbandonButton_Clicked(object sender, EventArgs e)
    {
        var message = isNewDictation 
            ? "Voulez-vous vraiment annuler la création de cette dictée ?"
            : "Voulez-vous vraiment abandonner les modifications apportées à cette dictée ?";

        // Only "Oui" completes the task; "Non" keeps the page open and the result still pending.
        if (await base.DisplayAlert("Confirmation", message, "Oui", "Non"))
        {
            //Abandon the dictation
            _tcs.TrySetResult((null, DictationEndingPageResult.Abandon));
        }
    }

    private void OnCancelClicked(object sender, EventArgs e)
    {
        // The caller receives no dictation and no result value.
        _tcs.TrySetResult((null, null));
    }
}
