/*
 * Runs the editing screen for one dictation, with separate audio for the dictation and its
 * instruction. The constructor empties the audio cache. It then either registers a new dictation
 * or copies the stored dictation and instruction files into the cache, and after that it loads the
 * audio services. Each button has a press and a release handler; they drive whichever AudioService
 * is current and switch the display mode. Leaving always goes through EndDictation, which shows a
 * modal DictationEndingPage, waits for its result, then sends, saves as draft or abandons before
 * closing the modal and the page. The dictationEndingPageShown flag is shared between EndDictation
 * and the lifecycle overrides, so the UI is not reset or unloaded while that modal covers the
 * page.
 */
using System;
using System.Threading.Tasks;
using AlreBex.Helpers;
using AlreBex.Objects;
using AlreBex.Services;
using AlreBex.Services.Audio;
using AlreBex.Services.Data;
using static AlreBex.Services.Audio.AudioService;

namespace AlreBex;

public partial class DictationEditorPage : ContentPage
{
    // Booléens
    private bool isNewDictation = true;

    // Objets
    private AnimationHelper? animateInfoImage;
    private AnimationHelper? animateBlurImage;
    /// <summary>
    /// Holds the fade animation of the latest tooltip and is replaced on each ShowToolTip call.
    /// </summary>
    private Task<bool>? tooltipFadeToTask;
    /// <summary>
    /// Built on the first ShowToolTip call with that call's delay, then stopped and restarted for
    /// every later tooltip. Its callback clears the label and hides the frame.
    /// </summary>
    private StoppableTimer? tooltipStoppableTimer;
    /// <summary>
    /// Set once in the constructor; this is the object that is added, saved, sent or removed.
    /// </summary>
    private Dictation currentDictation;

    // Bool et objets pour l'écran de fin (DictationEndingPage)

    private bool dictationEndingPageShown = false;

    // Noms et chemins des fichiers audio
    private string dictationFinalFileName = "dictation";
    private string instructionFinalFileName = "instruction";

    // Objets pour les services audio
    // currentAudioService points at either dictationAudioService or instructionAudioService and is
    // null until LoadAudioService runs, which is why callers check it.
    private AudioService? currentAudioService;
    private AudioService? dictationAudioService;
    private AudioService? instructionAudioService;
    private AudioType currentAudioType = AudioType.Dictation;

    /// <summary>
    /// The getter reads the overlay directly, but the setter only queues the change on the main
    /// thread. A read right after a set can therefore still return the old value. Exceptions from
    /// the queued change are swallowed.
    /// </summary>
    public bool IsWaiting
    {
        get { return IsLoadingOverlay.IsVisible; }
        set
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    IsLoadingOverlay.IsVisible = value;
                    MainGrid.IsEnabled = !value;
                }
                catch
                {
                    // Ignorer l'exception en cas d'échec 
                }
            });
        }
    }
    /// <summary>
    /// isSentDictation loads the dictation as an existing one, but afterwards the page treats it as
    /// new.
    /// </summary>
    public DictationEditorPage(Dictation dictation, bool isNewDictation, bool isSentDictation = false)
    {
        InitializeComponent();

        // The overlay stays up until CreateDictation or LoadDictation clears it.
        IsWaiting = true;

        // Routes the Shell navigation-bar back arrow through EndDictation, like the hardware back
        // button, so the page cannot be left without the ending dialog.
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior
        {
            Command = new Command(async () =>
            {
                await EndDictation();
            })
        });

        // Supprimer le fichier cache audio
        try
        {
            // This must run before LoadDictation, which copies the stored files into this same
            // cache; emptying it afterwards would remove them.
            DataController.EmptyCacheAudioService();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Erreur lors de la suppression du cache audio : " + ex.Message);
        }

        this.isNewDictation = isNewDictation;
        this.currentDictation = dictation;

        // Modification des éléments d'interface graphique
        // (Éléments déplacés de OnAppearing et OnEnterMode vers le constructeur de page pour optimiser le temps de réponse)
        if (isNewDictation == true)
        {
            // Neither task is awaited, so the constructor returns while the dictation is being
            // added or loaded, and the overlay covers that time.
            CreateDictation();
        }
        else
        {
            LoadDictation();
        }

        // Applied after loading has started. A sent dictation therefore gets the title "Nouvelle
        // dictée", has no delete item, and is removed if cancelled.
        if (isSentDictation == true) // Correction de la propriété CanBeResent (apparaissant dans la réclamation)
        {
            this.isNewDictation = true;
        }


        // Masquer le bouton de suppression si la nouvelle dictée
        if (this.isNewDictation == true)
        {
            // Checks Contains first so that Remove only runs when the item is still in the
            // toolbar.
            if (ToolbarItems.Contains(ShellDeleteDictationButton))
            {
                ToolbarItems.Remove(ShellDeleteDictationButton);
            }
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Keeps the display awake while recording; OnDisappearing turns this off again.
        DeviceDisplay.KeepScreenOn = true;

        // Évite de vérifier qu'on revient de l'affichage de la page de fin de dictée
        if (this.dictationEndingPageShown == false)
        {
            // Chargement des éléments d'interface graphique
            MainThread.BeginInvokeOnMainThread(LoadUI);

            // En réalité, cet élément est un appel de fonction asynchrone précédemment chargé dans l'événement UI Loaded et déplacé ici
            OnAppearingAsync();
        }
    }
    private async Task OnAppearingAsync()
    {
        if (this.dictationEndingPageShown == false)
        {
            // Vérifier et obtenir les permissions du micro si besoin
            bool permissionGranted = await CheckAndRequestMicrophonePermission();
            if (!permissionGranted)
            {
                // After a refusal the page goes inactive, but the audio service check below still
                // runs.
                InactiveMode();
                await DisplayAlert("Erreur", "Permission refusée", "OK");
            }

            // Vérifier le chargement du service audio, sinon le charger
            await CheckAudioServiceLoaded();
        }
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        DeviceDisplay.KeepScreenOn = false;
        if (this.dictationEndingPageShown == false)
        {
            // Disposes the animation helpers, except when the ending modal is the reason the page
            // disappeared.
            UnloadUI();
        }
    }
    protected override bool OnBackButtonPressed()
    {
        // EndDictation runs on the main thread and pops the page itself. Returning true stops the
        // default navigation so the dialog's answer decides whether the page closes.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await EndDictation();
        });

        // Empêcher le retour par défaut, nous devons attendre la fin du traitement de EndDictation avant de confirmer ou d'annuler le retour
        return true;
    }
    private void LoadUI()
    {
        // Textes, couleurs, états des éléments d'interface graphique
        Title = this.isNewDictation ? "Nouvelle dictée" : currentDictation.IdentValue;

        IdentValueLabel.Text = currentDictation.IdentValue;
        JobTitleLabel.Text = currentDictation.JobTitle;

        // Release builds show the bare version string, Beta and Alpha builds show a labelled
        // version, and any other channel shows "Inconnu".
        VersionNumberLabel.Text = App.CurrentDeploymentChannel switch
        {
            App.DeploymentChannels.Release => $"{AppInfo.VersionString}",
            App.DeploymentChannels.Beta => $"AlreBex - version Bêta : v.{AppInfo.VersionString}",
            App.DeploymentChannels.Alpha => $"AlreBex - version Alpha : v.{AppInfo.VersionString}",
            _ => "Inconnu"
        };

        // Non-release channels get white text on red so a test build stands out.
        if (App.CurrentDeploymentChannel != App.DeploymentChannels.Release)
        {
            VersionNumberLabel.TextColor = Colors.White;
            VersionNumberGrid.Background = Colors.Red;
        }

        // Valeurs VueMeter
        SetVueMeterValue(50);

        // Mode initial
        InitialMode();

        // The helpers are recreated on each LoadUI and disposed in UnloadUI. Until then they are
        // null, which is why ShowBlurOverlay checks them.
        animateInfoImage = new AnimationHelper(InfoImage);
        animateBlurImage = new AnimationHelper(BlurImage);
    }
    private void UnloadUI()
    {
        animateInfoImage?.Dispose();
        animateBlurImage?.Dispose();
    }

    // Méthodes
    private void ShowToolTip(string message, int delayInMilliseconds = 2000)
    {
        // The empty catch absorbs what Task.Dispose throws when the previous fade is still
        // running. The field is overwritten below either way.
        if (tooltipFadeToTask != null)
        {
            try { tooltipFadeToTask.Dispose(); tooltipFadeToTask = null; } catch { };
        }

        TooltipLabel.Text = message;
        TooltipFrame.IsVisible = true;
        TooltipFrame.Opacity = 1;

        // The fade and the timer share the delay. With the default 2000 ms, opacity goes from 1 to
        // 0 over 2 s, and the timer then hides the frame.
        tooltipFadeToTask = TooltipFrame.FadeTo(0, (uint)delayInMilliseconds, Easing.CubicIn);

        // Stopping and restarting the one timer resets the countdown, so a second tooltip shown
        // within the delay is not hidden early by the first tooltip's countdown.
        if (tooltipStoppableTimer != null)
        {
            tooltipStoppableTimer.Stop();
        }

        if (tooltipStoppableTimer == null)
        {
            tooltipStoppableTimer = new StoppableTimer(TimeSpan.FromMilliseconds(delayInMilliseconds), () =>
            {
                TooltipLabel.Text = "";
                TooltipFrame.IsVisible = false;
            });

            tooltipStoppableTimer.Start();
        }
        else
        {
            tooltipStoppableTimer.Start();
        }
    }
    private void ShowBlurOverlay(bool show)
    {
        if (show == true)
        {
            // The frame is shown before the rotation starts and hidden only after it stops.
            // Rotation failures are ignored.
            BlurFrame.IsVisible = true;

            if (animateBlurImage != null)
            {
                try { animateBlurImage.StartRotation(); } catch { }
            }
        }
        else
        {
            if (animateBlurImage != null)
            {
                try { animateBlurImage.StopRotation(); } catch { }
            }

            BlurFrame.IsVisible = false;
        }
    }
    private void ShowInfosOverlay(bool show)
    {
        if (show == true)
        {
            InfoFrame.IsVisible = true;
        }
        else
        {
            // Hiding also hides the retry button, so the next display starts without it unless a
            // SetInfosOverlayProperties call turns it on.
            InfoRetryButton.IsVisible = false;
            InfoFrame.IsVisible = false;
        }
    }
    /// <summary>
    /// Theme-aware overload: the glyph colour follows the light or dark app theme through
    /// SetAppThemeColor.
    /// </summary>
    private void SetInfosOverlayProperties(string iconGlyph, Color lightGlyphColor, Color darkGlyphColor, string text, bool retryButtonVisible = false)
    {
        InfoGlyph.Glyph = iconGlyph;
        InfoGlyph.SetAppThemeColor(FontImageSource.ColorProperty, lightGlyphColor, darkGlyphColor);

        InfoLabel.Text = text;

        // The visibility is only assigned when it actually changes.
        if (retryButtonVisible != InfoRetryButton.IsVisible)
        {
            InfoRetryButton.IsVisible = retryButtonVisible;
        }
    }
    /// <summary>
    /// Fixed-colour overload: one colour is used whatever the theme.
    /// </summary>
    private void SetInfosOverlayProperties(string iconGlyph, Color glyphColor, string text, bool retryButtonVisible = false)
    {
        InfoGlyph.Glyph = iconGlyph;
        InfoGlyph.Color = glyphColor;

        InfoLabel.Text = text;

        if (retryButtonVisible != InfoRetryButton.IsVisible)
        {
            InfoRetryButton.IsVisible = retryButtonVisible;
        }
    }
    /// <summary>
    /// Text-only overload; it leaves the glyph and its colour as the last call set them.
    /// </summary>
    private void SetInfosOverlayProperties(string text, bool retryButtonVisible = false)
    {
        InfoLabel.Text = text;

        if (retryButtonVisible != InfoRetryButton.IsVisible)
        {
            InfoRetryButton.IsVisible = retryButtonVisible;
        }
    }

    // Gestionnaires d'événements
    private void OnDictationParamsClicked(object sender, EventArgs e)
    {

    }
    private async void OnDeleteDictationClicked(object sender, EventArgs e)
    {
        string message = "Voulez-vous vraiment supprimer définitivement cette dictée ?";
        bool answer = await DisplayAlert("Confirmation", message, "Oui", "Non");

        if (answer == true)
        {
            // DeleteDictation pops the page itself when the removal succeeds.
            await DeleteDictation();
        }
    }
    // Gestion du mode d'affichage d'information

    private void InfoRetryButton_Released(object sender, EventArgs e)
    {
    }

    // Bouton supprimer dictée

    private void DeleteButton_Pressed(object sender, EventArgs e)
    {
        // Press handlers only give haptic feedback; the action itself happens on release.
        HapticFeedbackClick();
    }
    private async void DeleteButton_Released(object sender, EventArgs e)
    {
        // The wording follows isNewDictation: a new dictation is discarded entirely, while an
        // existing one only loses this session's changes.
        string message = this.isNewDictation ?
        "Voulez-vous vraiment annuler la création de cette dictée ?" :
        "Voulez-vous vraiment abandonner les modifications apportées à cette dictée ?";

        bool answer = await DisplayAlert("Confirmation", message, "Oui", "Non");

        if (answer == true)
        {
            // Only new dictations are removed. For an existing one nothing is saved back, so its
            // stored files stay as they were before editing.
            await CancelDictation();

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync(true);
            });
        }
    }

    // Bouton envoyer dictée (Terminer l'enregistrement)

    private void NewSendButton_Pressed(object sender, EventArgs e)
    {
        HapticFeedbackClick();
    }
    private async void NewSendButton_Released(object sender, EventArgs e)
    {
        await EndDictation();
    }

    // Bouton enregistrement vocal

    private void RecordButton_Pressed(object sender, EventArgs e)
    {
        HapticFeedbackClick();
    }
    private async void RecordButton_Released(object sender, EventArgs e)
    {
        // Vérifier et obtenir les permissions du micro si besoin
        bool permissionGranted = await CheckAndRequestMicrophonePermission();
        if (!permissionGranted)
        {
            await DisplayAlert("Erreur", "Permission refusée", "OK");
            return;
        }

        if (currentAudioService == null)
        {
            await DisplayAlert("Erreur", "Aucun service audio chargé", "OK");
            return;
        }

        // Playback is stopped first so that recording never runs at the same time as playback.
        if (currentAudioService.State == AudioState.Playing)
        {
            currentAudioService.StopPlaying();
        }

        // Works as a toggle. A tap while recording stops it, zeroes the meter and enters pause
        // mode. Any other tap starts recording at the slider position truncated to int, for
        // example 1234.7 becomes 1234.
        if (currentAudioService.State == AudioState.Recording)
        {
            currentAudioService.StopRecording();
            UpdateVolume(0);
            RecordingPauseMode();

            HapticFeedbackLongPress();
        }
        else
        {
            UpdateVolume(0);
            currentAudioService.StartRecording((int)AudioSlider.Value);
            RecordingMode();
        }
    }
    private void RewindButton_Pressed(object sender, EventArgs e)
    {
        // Rewinding lasts as long as the button is held; release stops it. The mode changes even
        // when no service is loaded.
        HapticFeedbackClick();

        if (currentAudioService != null)
        {
            currentAudioService.StartMovingBackward();
        }

        RewindingMode();
    }
    private void RewindButton_Released(object sender, EventArgs e)
    {
        // Shared end of a hold: movement stops and the page goes back to pause mode.
        HapticFeedbackLongPress();

        if (currentAudioService != null)
        {
            currentAudioService.StopMoving();
        }

        RecordingPauseMode();
    }
    private void PlayPauseButton_Pressed(object sender, EventArgs e)
    {
        HapticFeedbackClick();

        if (currentAudioService == null)
        {
            return;
        }

        // A recording in progress is stopped before playback starts.
        if (currentAudioService.State == AudioService.AudioState.Recording)
        {
            currentAudioService.StopRecording();
        }

        // Playback starts only if not already playing. If PlayAudio throws, the error is logged
        // and the display mode does not change.
        if (currentAudioService.State != AudioState.Playing)
        {
            try
            {
                currentAudioService.PlayAudio();
                PlayingMode();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }
    }
    private void PlayPauseButton_Released(object sender, EventArgs e)
    {
        // Playback lasts only while the button is held; release stops it and goes back to pause
        // mode with the meter at zero.
        HapticFeedbackLongPress();

        if (currentAudioService != null && currentAudioService.State == AudioState.Playing)
        {
            currentAudioService.StopPlaying();
        }

        UpdateVolume(0);
        RecordingPauseMode();
    }
    private void ForwardButton_Pressed(object sender, EventArgs e)
    {
        HapticFeedbackClick();

        if (currentAudioService != null)
        {
            // Mirror of the rewind pair: movement continues until ForwardButton_Released calls
            // StopMoving.
            currentAudioService.StartMovingForward();
        }

        FastForwardingMode();
    }
    private void ForwardButton_Released(object sender, EventArgs e)
    {
        HapticFeedbackLongPress();

        if (currentAudioService != null)
        {
            currentAudioService.StopMoving();
        }

        RecordingPauseMode();
    }

    // Bouton d'insertion et d'écrasement de l'enregistrement en cours

    private void InsertOverwriteButton_Pressed(object sender, EventArgs e)
    {
        HapticFeedbackClick();
    }
    private void InsertOverwriteButton_Released(object sender, EventArgs e)
    {
        // Toggles between inserting into and overwriting the current recording.
        SwitchAudioEditionMode();
    }

    // Bouton dicter la dictée / Écouter l'instruction

    private void InstDictButton_Pressed(object sender, EventArgs e)
    {
        HapticFeedbackClick();
    }
    private void InstDictButton_Released(object sender, EventArgs e)
    {
        // Toggles between the dictation and the instruction audio.
        SwitchAudioFileMode();
    }

    // Bouton annuler du mode déplacement

    private void CancelButton_Pressed(object sender, EventArgs e)
    {
        HapticFeedbackClick();
    }
    private void CancelButton_Released(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// The playback position is applied only when the drag ends, not on every value change. The
    /// slider value is truncated to int.
    /// </summary>
    private void AudioSlider_DragCompleted(object sender, EventArgs e)
    {
        if (currentAudioService != null)
        {
            currentAudioService.SetPosition((int)AudioSlider.Value);
        }
    }
    private void AudioSlider_ValueChanged(object sender, ValueChangedEventArgs e)
    {
    }

    // Gestion des dictées

    private async Task CreateDictation()
    {
        IsWaiting = true;
        // Yielding lets the queued overlay update reach the screen before the storage work starts.
        await Task.Yield();

        // The dictation is stored first so that the audio service is loaded for a dictation that
        // already exists.
        await DictationsManager.AddDictationAsync(currentDictation);
        LoadAudioService();
        IsWaiting = false;
    }
    private async Task LoadDictation()
    {
        IsWaiting = true;
        await Task.Yield();

        // Charger la dictée pour la modifier

        // Charger le fichier dictée
        DataController.CopyToCacheAudioService(DictationStorageHelper.GetDictationFilePath(currentDictation.UId), true);

        // Charger le fichier instruction
        DataController.CopyToCacheAudioService(DictationStorageHelper.GetInstructionFilePath(currentDictation.UId), true);

        LoadAudioService();
        IsWaiting = false;
    }
    private async Task EndDictation()
    {
        IsWaiting = true;
        await Task.Yield();

        try
        {
            // Durations are recorded before the modal opens so the ending page can show them. A
            // service that is not loaded gives 0.
            currentDictation.DictationDuration = dictationAudioService?.Duration ?? 0;
            currentDictation.InstructionDuration = instructionAudioService?.Duration ?? 0;

            // Set before the push, because pushing the modal triggers the page's lifecycle
            // overrides.
            dictationEndingPageShown = true;
            var prompt = new DictationEndingPage(currentDictation, isNewDictation);
            await Navigation.PushModalAsync(prompt);

            var (newSettings, result) = await prompt.WaitForResultAsync();

            // Both values null means the modal was closed without a choice. Only the modal closes,
            // and the user goes back to editing.
            if (newSettings == null && result == null)
            {
                await Navigation.PopModalAsync();
                dictationEndingPageShown = false;
                IsWaiting = false;
                return;
            }

            // Send and Interrupt apply the new settings before saving; Abandon ignores them. A
            // null result with settings skips the switch, but both pops below still run.
            if (result.HasValue)
            {
                switch (result.Value)
                {
                    case DictationEndingPage.DictationEndingPageResult.Send:
                        if (newSettings != null)
                        {
                            currentDictation.SetPropertiesFrom(newSettings);
                        }
                        await SendDictation();
                        break;
                    case DictationEndingPage.DictationEndingPageResult.Interrupt:
                        if (newSettings != null)
                        {
                            currentDictation.SetPropertiesFrom(newSettings);
                        }
                        await InterruptDictation();
                        break;
                    case DictationEndingPage.DictationEndingPageResult.Abandon:
                        await CancelDictation();
                        break;
                }
            }

            // The modal is closed first, then the editor. Yielding between the two lets the first
            // navigation settle.
            await Navigation.PopModalAsync();
            await Task.Yield();
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Erreur lors de la mise à jour de l'objet dictation : " + ex.Message);
            // The editor stays open with what could not be saved; only the ending page closes.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
            await DisplayAlert("Erreur", "La dictée n'a pas pu être enregistrée : " + ex.Message, "OK");
        }
        finally
        {
            // Runs on every path, including the early return above and the success path after both
            // pops.
            dictationEndingPageShown = false;
            IsWaiting = false;
        }
    }
    private async Task SendDictation()
    {
        // Sauvegarder la dictée
        await SaveDictation();

        // Lancement de la tâche d'envoi
        _ = Task.Run(async () =>
        {
            try
            {
                await DictationsManager.TrySendDictationAsync(currentDictation);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Erreur lors de l'envoi : {ex.Message}");
            }
        });
    }
    private async Task InterruptDictation()
    {
        // The Draft state is set before saving so that it is stored with the object.
        currentDictation.SendState = Dictation.SendStates.Draft;
        await SaveDictation();
    }
    private async Task SaveDictation()
    {
        // The counter goes up on every save, drafts included, before any step can fail. For
        // example, 4 becomes 5 even if the file copy then fails.
        int counter = Preferences.Get("DictationCounter", defaultValue: 0);
        Preferences.Set("DictationCounter", counter + 1);

        // Sauvegarde l'objet
        try
        {
            // Each save step has its own try. A failure in the object update or in one audio file
            // is logged and does not block the others, but a dictation recording that could not
            // be kept stops the save, so the page is not closed as if it were saved.
            await DictationsManager.UpdateDictationAsync(currentDictation, invokeUpdated: true);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Erreur lors de la mise à jour de l'objet dictation : " + ex.Message);
        }

        // Sauvegarde le fichier de dictée

        try
        {
            if (dictationAudioService != null)
            {
                DictationStorageHelper.SaveDictationFile(this.dictationAudioService.GetFinalFilePath(), currentDictation.UId);
            }
            else
            {
                throw new Exception("Le service audio de dictée n'est pas chargé.");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Erreur lors de la sauvegarde du fichier de dictée : " + ex.Message);
            // When the service is null, File.Exists receives null and returns false. A missing
            // service is therefore only logged, and the save goes on.
            if (File.Exists(dictationAudioService?.GetFinalFilePath()))
            {
                throw;
            }
        }

        // Sauvegarde le fichier d'instruction

        try
        {
            if (instructionAudioService != null)
            {
                DictationStorageHelper.SaveInstructionFile(this.instructionAudioService.GetFinalFilePath(), currentDictation.UId);
            }
            else
            {
                // A missing instruction service is logged only; the save still counts as done.
                throw new Exception("Le service audio d'instruction n'est pas chargé.");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Erreur lors de la sauvegarde du fichier d'instruction : " + ex.Message);
        }
    }
    private async Task CancelDictation()
    {
        // Existing dictations are kept; only one created on this page is removed.
        if (isNewDictation == true)
        {
            // Supprimer l'objet 

            await DictationsManager.RemoveDictationAsync(currentDictation);
        }
    }
    private async Task DeleteDictation()
    {
        IsWaiting = true;
        await Task.Yield();

        try
        {
            // The page closes only after the removal succeeds. On failure the error is logged and
            // the page stays open.
            await DictationsManager.RemoveDictationAsync(currentDictation);
            await Task.Yield();
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Erreur lors de la suppression de l'objet dictation : " + ex.Message);
        }
        finally
        {
            IsWaiting = false;
        }
    }

    // OnMeterUpdate (Visualiseur de niveau de lecture)
    private void UpdateProgress(int duration, int position)
    {
        try
        {
            // SetAudioTime takes the position first and the duration second, the reverse of this
            // method's parameters.
            SetAudioTime(position, duration);
        }
        catch
        {
            Console.WriteLine("Erreur lors de la mise à jour de la barre de progression");
        }
    }

    private void UpdateVolume(int volume)
    {
        try
        {
            // Assurer que le volume soit à 100% au maximum (parfois, le VU-mètre affiche 101%) puis lisser l'affichage
            SetVueMeterValue(Math.Min(100, (volume * 1.5)));
        }
        catch
        {
            Console.WriteLine("Erreur lors de la mise à jour du volume");
        }
    }

    // OnPlaybackStopped
    private void PlaybackFinished()
    {
        // When playback ends, the page returns to the same pause mode used after recording or
        // moving.
        RecordingPauseMode();
    }
}
