/*
 * Edits a site's default author, recipient, dictation type and topic through pickers, then saves
 * the site with SitesManager. The constructor stores the site and runs LoadUI on the main thread,
 * which fills the pickers from the site's lists and preselects its current defaults. Save writes
 * the picker choices back to the site, adds and activates it or updates it, navigates back, and
 * completes the task from WaitForCloseAsync with true. Cancel and the back button complete that
 * task with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using AlreBex.Objects;
using AlreBex.Services;

namespace AlreBex;

public partial class WorkflowEditorPage : ContentPage
{
    private readonly Site site;
    private bool isNewSite = true;
    /// <summary>
    /// Completed by save, cancel or back; TrySetResult ignores every call after the first, so
    /// callers of WaitForCloseAsync see only the first outcome.
    /// </summary>
    private readonly TaskCompletionSource<bool> _tcs = new();

    public WorkflowEditorPage(Site site, bool isNewSite = true)
    {
        InitializeComponent();

        this.isNewSite = isNewSite;
        this.site = site;
        // Runs LoadUI on the main thread, where the picker properties are set.
        MainThread.BeginInvokeOnMainThread(LoadUI);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    protected override bool OnBackButtonPressed()
    {
        _tcs.TrySetResult(false);
        return base.OnBackButtonPressed();
    }

    private void LoadUI()
    {
        AuteurPicker.ItemsSource = site.AuthorsList;
        DestinatairePicker.ItemsSource = site.RecipientsList?.OrderBy(x => x.ToOrderingString()).ToList();
        DictationTypePicker.ItemsSource = new List<string> { "Reconnaissance vocale", "Dictée numérique" };
        DictionnairePicker.ItemsSource = site.TopicsList?.OrderBy(x => x).ToList();

        try{AuteurPicker.SelectedItem = site.DefaultAuthor;} catch {}
        // Selects the recipient whose LoginName matches the default recipient's. If none matches,
        // it falls back to the first service in ordering-string order. Any exception is swallowed.
        try{DestinatairePicker.SelectedItem = site.RecipientsList?.FirstOrDefault(x => x.LoginName == site.DefaultRecipient?.LoginName) ?? site.ServicesList?.OrderBy(x => x.ToOrderingString()).FirstOrDefault();} catch {}
        // The integer value of the dictation type is used directly as an index into the two-entry
        // list.
        try{DictationTypePicker.SelectedIndex = (int)site.DefaultDictationType;} catch {}
        try { DictionnairePicker.SelectedItem = site.DefaultTopic ?? site.TopicsList?.OrderBy(x => x).FirstOrDefault(); } catch {}
    }

    public Task<bool> WaitForCloseAsync()
    {
        return _tcs.Task;
    }

    private void OnAuteurChanged(object sender, EventArgs e)
    {
        // Gestionnaire pour le changement d'auteur
    }

    private void OnDestinataireChanged(object sender, EventArgs e)
    {
        // Gestionnaire pour le changement de destinataire
    }

    private void OnDictationTypeChanged(object sender, EventArgs e)
    {
        // Gestionnaire pour le changement de type de dictée
    }

    private void OnDictionnaireChanged(object sender, EventArgs e)
    {
        // Gestionnaire pour le changement de dictionnaire
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        if (DestinatairePicker.SelectedItem is LoginUserInfo destinataire) {site.DefaultRecipient = destinataire;}

        // Définir le type de dictée par défaut
        Site.DictationTypes defaultDictationType = Site.DictationTypes.BatchModeRecognition;
        // Only index 1 maps to DigitalDictation. Index 0, -1 (no selection) or any other index
        // keeps BatchModeRecognition.
        if (DictationTypePicker.SelectedIndex > 0)
        {
            switch (DictationTypePicker.SelectedIndex)
            {
                case 0:
                    defaultDictationType = Site.DictationTypes.BatchModeRecognition;
                    break;
                case 1:
                    defaultDictationType = Site.DictationTypes.DigitalDictation;
                    break;
            }
        }
        site.DefaultDictationType = defaultDictationType;

        // Définir le dictionnaire par défaut
        var selectedTopic = DictionnairePicker.SelectedItem as string;
        if (selectedTopic != null)
        {
            site.DefaultTopic = selectedTopic;
            // Chosen by matching Nom to the topic; null when nothing matches or the list is null.
            site.DefaultWorkType = site.WorktypesList?.FirstOrDefault(x => x.Nom == selectedTopic);
        }

        // A new site is added and then made the active site, while an existing site is only
        // updated.
        if (this.isNewSite)
        {
            await SitesManager.AddSiteAsync(site);
            await SitesManager.SetActiveSite(site);
        }
        else await SitesManager.UpdateSiteAsync(site);

        // The waiting caller is released with true only after the navigation back has finished.
        await Shell.Current.GoToAsync("..");
        _tcs.TrySetResult(true);
    }

    private async void OnCancelClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("..");
        _tcs.TrySetResult(false);
    }
}
