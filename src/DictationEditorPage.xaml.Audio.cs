/*
 * Builds two audio services, one for dictation and one for instruction, and points
 * currentAudioService at whichever the page is driving. Both services report progress, level peaks
 * and end of playback to the same three page handlers. SetAudioType switches the active service
 * and refreshes the progress display. CheckAudioServiceLoaded waits for a loaded service before
 * pushing its times to the UI, and the permission helper asks for microphone access only when it
 * is missing.
 */
using Microsoft.Maui.ApplicationModel;
using AlreBex.Services.Audio;

namespace AlreBex;

public partial class DictationEditorPage
{
    /// <summary>
    /// Starts in insertion; SwitchAudioEditionMode flips it between insertion and overwrite.
    /// </summary>
    AudioService.AudioMode currentAudioMode = AudioService.AudioMode.Insertion;

    /// <summary>
    /// Both services are subscribed to the same handlers, so their events reach the page through
    /// one set of callbacks.
    /// </summary>
    void LoadAudioService()
    {
        dictationAudioService = new AudioService(dictationFinalFileName, AudioService.AudioType.Dictation);
        dictationAudioService.OnProgressUpdated += UpdateProgress;
        dictationAudioService.OnAudioPeakChanged += UpdateVolume;
        dictationAudioService.OnPlaybackFinished += PlaybackFinished;

        instructionAudioService = new AudioService(instructionFinalFileName, AudioService.AudioType.Instruction);
        instructionAudioService.OnProgressUpdated += UpdateProgress;
        instructionAudioService.OnAudioPeakChanged += UpdateVolume;
        instructionAudioService.OnPlaybackFinished += PlaybackFinished;

        // Runs after both services exist, so currentAudioService is non-null when dictation
        // becomes active.
        SetAudioType(AudioService.AudioType.Dictation);
    }

    /// <summary>
    /// Polls every 500 ms with no timeout, first for an active service and then for its Loaded
    /// flag, so it can wait indefinitely.
    /// </summary>
    async Task CheckAudioServiceLoaded()
    {
        while (currentAudioService == null)
        {
            await Task.Delay(500);
        }

        while (!currentAudioService.Loaded)
        {
            await Task.Delay(500);
        }

        // Marshalled to the main thread because the waits above may resume elsewhere.
        MainThread.BeginInvokeOnMainThread(() => UpdateProgress(currentAudioService.Duration, currentAudioService.Position));
    }

    /// <summary>
    /// Prompts only when not already granted; any status other than Granted, including denied or
    /// restricted, yields false.
    /// </summary>
    async Task<bool> CheckAndRequestMicrophonePermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
        if (status != PermissionStatus.Granted)
        {
            status = await Permissions.RequestAsync<Permissions.Microphone>();
        }
        return status == PermissionStatus.Granted;
    }

    /// <summary>
    /// The null checks cover calls made before LoadAudioService has created the services.
    /// </summary>
    void SetAudioType(AudioService.AudioType type)
    {
        switch (type)
        {
            case AudioService.AudioType.Dictation:
                currentAudioType = AudioService.AudioType.Dictation;
                currentAudioService = dictationAudioService;
                if (currentAudioService != null)
                {
                    currentAudioService.CurrentAudioType = AudioService.AudioType.Dictation;
                }
                break;
            case AudioService.AudioType.Instruction:
                currentAudioType = AudioService.AudioType.Instruction;
                currentAudioService = instructionAudioService;
                if (currentAudioService != null)
                {
                    currentAudioService.CurrentAudioType = AudioService.AudioType.Instruction;
                }
                break;
        }

        // The display is refreshed only when the newly selected service exists.
        if (currentAudioService != null)
        {
            UpdateProgress(currentAudioService.Duration, currentAudioService.Position);
        }
    }
}
