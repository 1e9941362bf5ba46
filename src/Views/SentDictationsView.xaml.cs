/*
 * Shows the sent dictations inside a parent dictations page, refilling its list from
 * DictationsManager whenever the manager raises DictationsLoaded and again once the view is
 * loaded. Tapping an item opens it in the editor when selection mode is off, or toggles its
 * selection when it is on. Pull-to-refresh only stops the refresh spinner.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AlreBex.Objects;
using AlreBex.Services;
using Microsoft.Maui.ApplicationModel; // Ensure MainThread is available
using AlreBex.Converters;

namespace AlreBex.Views;

public partial class SentDictationsView : ContentView, INotifyPropertyChanged
{
    private DictationsPage parent;
    /// <summary>
    /// Set back to true after each refresh; while true, the refresh handler clears the spinner.
    /// </summary>
    private bool manualRefresh = true;

    public SentDictationsView(DictationsPage parent)
    {
        this.parent = parent;
        InitializeComponent();
        BindingContext = this;
        // The handler posts to the main thread, so the manager may raise this event from any
        // thread.
        DictationsManager.DictationsLoaded += LoadItemsSource;
        // Attach a Loaded event handler to the view
        this.Loaded += OnViewLoaded;
    }

    /// <summary>
    /// Replaces the whole ItemsSource with the collection the manager returns; posting keeps the UI
    /// update on the main thread.
    /// </summary>
    void LoadItemsSource()
    {
        //On platform thread
        MainThread.BeginInvokeOnMainThread(() => { SentDictationsListView.ItemsSource = DictationsManager.GetSentDictationCollection(); });
        
    }
    public void SetSelectionMode(bool isSelectionMode)
    {
    }
    private void OnViewLoaded(object sender, EventArgs e)
    {
        // Fills the list even if DictationsLoaded was raised before this view subscribed.
        LoadItemsSource();
    }

    void OnSentRefresh(object sender, EventArgs e)
    {
        if (manualRefresh)
        {
            MainThread.BeginInvokeOnMainThread(() => { SentRefreshViewControl.IsRefreshing = false; });
        }
        manualRefresh = true;
    }

    async void OnSentDictationClicked(object sender, EventArgs e)
    {
        if (!DictationsManager.IsSelectionMode)
        {
            if (sender is Button button && button.CommandParameter is Dictation dictation)
            {
                if (dictation.SendState == Dictation.SendStates.Sending)
                {
                    await parent.DisplayAlert("Erreur", "Le dictée est en cours d'envoi", "OK");
                }
                else
                {
                    // Any dictation not in the NotSent state is edited through the copy returned
                    // by CopyDictationAsync rather than the sent one itself.
                    if (dictation.SendState != Dictation.SendStates.NotSent)
                    {
                        dictation = await DictationsManager.CopyDictationAsync(dictation);
                    }
                    // The parent's waiting flag stays set until the editor page push completes.
                    parent.IsWaiting = true;   
                    var dictationEditorPage = new DictationEditorPage(dictation, false, true);
                    await Navigation.PushAsync(dictationEditorPage);
                    parent.IsWaiting = false;
                }
            }
        }
        else
        {
            if (sender is Button button && button.CommandParameter is Dictation dictation)
            {
                dictation.IsSelected = !dictation.IsSelected;
            }
        }
    }

    void OnSentDictationPressed(object? sender, EventArgs e)
    {

    }

    void OnSentDictationReleased(object? sender, EventArgs e)
    {

    }
    // Event handler for long press
    void OnLongPress(object sender)
    {
    }

}
