/*
 * Shows the user's dictations in two tabs, one for drafts and one for sent dictations, and lets
 * the user start a new dictation. The constructor subscribes to the DictationsManager load and
 * update events, and the handlers refresh the tab counts on the main thread. IsWaiting controls a
 * loading overlay: it is raised at construction and cleared once counts are refreshed. Adding a
 * dictation takes the active site, collects an ident and job title from a modal page, builds a
 * draft from the site's defaults, then opens the editor.
 */
using CommunityToolkit.Maui.Views;
using AlreBex.Objects;
using AlreBex.Popups;
using AlreBex.Services;
using AlreBex.Views;

namespace AlreBex;

public partial class DictationsPage : ContentPage
{
    /// <summary>
    /// The getter reads the overlay's visibility directly. The setter queues its change on the main
    /// thread, so background event handlers can call it. A read straight after a set can still
    /// return the old value until the queued change runs.
    /// </summary>
    public bool IsWaiting
    {
        get
        {
            return IsLoadingOverlay.IsVisible;
        }
        set
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    IsLoadingOverlay.IsVisible = value;
                    // The chained assignment disables both the grid and the options button while
                    // the overlay is shown.
                    MainGrid.IsEnabled = DictationOptionsButton.IsEnabled = !value;
                }
                catch { }
            });
        }
    }

    private DraftDictationsView _draftsView;
    private SentDictationsView _sentView;
    /// <summary>
    /// Holds "Drafts" or "Sent". ShowTab sets it, and SetSelectionMode switches on these exact
    /// strings.
    /// </summary>
    public string CurrentTab = "Drafts";

    public DictationsPage()
    {
        InitializeComponent();

        // The overlay stays up until OnDictationsUpdated clears it.
        IsWaiting = true;

        DictationsManager.DictationsLoaded += OnDictationsLoaded;
        DictationsManager.DictationsUpdated += OnDictationsUpdated;
        // Dictations loaded before the page was made are shown at once.
        if (App.IsLoaded) OnDictationsLoaded();

        _draftsView = new DraftDictationsView(this);
        _sentView = new SentDictationsView(this);

        Tab0Content.Content = _draftsView;
        Tab1Content.Content = _sentView;

        if (Application.Current != null)
            Application.Current.RequestedThemeChanged += Current_RequestedThemeChanged;
    }

    /// <summary>
    /// A theme change calls NotifyJobPriorityChanged on each dictation returned by GetDictations.
    /// </summary>
    private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
        var dictations = DictationsManager.GetDictations();
        foreach (var dictation in dictations) { dictation.NotifyJobPriorityChanged(); }
    }

    /// <summary>
    /// Entering selection mode shows an alert and stops when the current tab's collection is empty.
    /// A CurrentTab value other than the two names skips that check, and leaving selection mode
    /// always goes through. The flag is set on the manager and on both views, and adding a
    /// dictation is blocked while selecting.
    /// </summary>
    public async Task SetSelectionMode(bool isSelectionMode)
    {
        if (isSelectionMode)
        {
            switch (CurrentTab)
            {
                case "Drafts":
                    if (DictationsManager.GetDraftDictationCollection().Count <= 0)
                    {
                        await DisplayAlert("Alerte", "Aucune dictée à sélectionner", "OK");
                        return;
                    }
                    break;
                case "Sent":
                    if (DictationsManager.GetSentDictationCollection().Count <= 0)
                    {
                        await DisplayAlert("Alerte", "Aucune dictée à sélectionner", "OK");
                        return;
                    }
                    break;
            }
        }
        DictationsManager.IsSelectionMode = isSelectionMode;
        _draftsView.SetSelectionMode(isSelectionMode);
        _sentView.SetSelectionMode(isSelectionMode);
        AddDictationButton.IsEnabled = !isSelectionMode;
    }

    /// <summary>
    /// The outgoing tab slides out over 250 ms (Sent to +100, Drafts to -100) and is hidden. The
    /// incoming tab, still offset from its own earlier slide-out, slides back to x = 0. The active
    /// tab's button is disabled, and an unknown tab name does nothing.
    /// </summary>
    private async void ShowTab(string tab)
    {
        switch (tab)
        {
            case "Drafts":
                {
                    CurrentTab = "Drafts";
                    if (Tab1Content.IsVisible) { await Tab1Content.TranslateTo(100, 0, 250, Easing.CubicIn); }
                    Tab1Content.IsVisible = false;
                    Tab0Content.IsVisible = true;
                    Tab1Button.IsEnabled = true;
                    Tab0Button.IsEnabled = false;
                    await Tab0Content.TranslateTo(0, 0, 250, Easing.CubicOut);
                    break;
                }
            case "Sent":
                {
                    CurrentTab = "Sent";
                    if (Tab0Content.IsVisible) { await Tab0Content.TranslateTo(-100, 0, 250, Easing.CubicIn); }
                    Tab0Content.IsVisible = false;
                    Tab1Content.IsVisible = true;
                    Tab0Button.IsEnabled = true;
                    Tab1Button.IsEnabled = false;
                    await Tab1Content.TranslateTo(0, 0, 250, Easing.CubicOut);
                    break;
                }
        }
    }

    private void OnDictationsLoaded()
    {
        OnDictationsUpdated();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // After the first load the Sent tab is hidden, so the page opens on drafts.
            Tab1Content.IsVisible = false;
        });
    }

    private void OnDictationsUpdated()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var draftsCount = DictationsManager.GetDraftDictationCollection().Count;
            var sentCount = DictationsManager.GetSentDictationCollection().Count;

            // Counts above 999 are capped in the label: 1200 drafts gives "Boîte d'envoi (999+)",
            // while 42 gives "(42)".
            if (draftsCount > 999) { Tab0Button.Text = $"Boîte d'envoi (999+)"; }
            else { Tab0Button.Text = $"Boîte d'envoi ({draftsCount})"; }
            if (sentCount > 999) { Tab1Button.Text = $"Dictées envoyées (999+)"; }
            else { Tab1Button.Text = $"Dictées envoyées ({sentCount})"; }
        });

        // Sits outside the queued block because the IsWaiting setter does its own main-thread
        // dispatch.
        IsWaiting = false;
    }

    private void OnTabClicked(object sender, EventArgs e)
    {
        if (sender is Button clickedButton)
        {
            var command = clickedButton.CommandParameter.ToString();
            if (command == null) { return; }
            // The tab buttons pass the tab name through CommandParameter, and ShowTab matches it.
            ShowTab(command);
        }
    }

    private async void OnAddDictationClicked(object sender, EventArgs e)
    {
        IsWaiting = true;

        // Allow UI to update
        await Task.Yield();

        Site? activeSite = SitesManager.GetActiveSite();

        if (activeSite == null)
        {
            await DisplayAlert("Attention", $"Aucun site n'est actif." + System.Environment.NewLine + $"Veuillez ajouter un site pour créer une nouvelle dictée.", "OK");

            // Allow UI to update
            await Task.Yield();

            // With no active site, the user is sent to the site editor route instead of creating a
            // dictation.
            await Shell.Current.GoToAsync("SiteEditorPage");

            IsWaiting = false;
        }
        else
        {
            try
            {
                var creationPage = new DictationCreationPage();
                await Navigation.PushModalAsync(creationPage);

                var (ident, jobTitle) = await creationPage.WaitForResultAsync();

                // A null ident and a null job title together mean the user cancelled, so the modal
                // is closed and nothing is created.
                if (ident == null && jobTitle == null)
                {
                    await Navigation.PopModalAsync(); IsWaiting = false;
                    return;
                }

                // activeSite is non-null here, so each ?? fallback applies only when that
                // particular site default is itself null.
                Dictation newDictation = new Dictation
                {
                    Site = activeSite,
                    IdentValue = ident ?? "",
                    JobTitle = jobTitle ?? "",
                    Author = activeSite?.DefaultAuthor ?? new LoginUserInfo(),
                    Recipient = activeSite?.DefaultRecipient ?? new LoginUserInfo(),
                    DictationType = activeSite?.DefaultDictationType ?? Site.DictationTypes.BatchModeRecognition,
                    Topic = activeSite?.DefaultTopic ?? "",
                    WorkType = activeSite?.DefaultWorkType ?? new Worktype(),
                    SendState = Dictation.SendStates.Draft,
                };

                // The creation modal is closed before the editor is pushed.
                await Navigation.PopModalAsync();

                // Allow UI to update
                await Task.Yield();

                await Navigation.PushAsync(new DictationEditorPage(newDictation, true, isSentDictation: false));
            }
            catch (Exception ex)
            {
                // Any failure while creating the dictation ends in this alert, and the finally
                // block clears the overlay in every case.
                await DisplayAlert("Erreur", $"Impossible de créer la dictée : {ex.Message}", "OK");
            }
            finally { IsWaiting = false; }
        }
    }

    private void DictationOptionsButton_Clicked(object sender, EventArgs e)
    {
        this.ShowPopup(new DictationOptionsPopup(this));
    }

    private void OnSwipeLeft(object sender, SwipedEventArgs e)
    {
        // A swipe left shows Sent and a swipe right shows Drafts, matching the slide directions in
        // ShowTab.
        ShowTab("Sent");
    }

    private void OnSwipeRight(object sender, SwipedEventArgs e)
    {
        ShowTab("Drafts");
    }
}
