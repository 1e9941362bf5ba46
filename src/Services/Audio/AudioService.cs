/*
 * Wraps one PlatformAudioService, passing transport calls straight to it and re-raising its state,
 * progress, peak and playback-finished events to its own subscribers. The audio type picks which
 * temp file the platform object works on. The constructor that takes a file name also passes that
 * final name on, so an existing recording is loaded and each later recording is copied back to it.
 * Position and duration are cached from progress events, and the move methods seek in steps driven
 * by a 50 ms timer until StopMoving.
 */
using Timer = System.Timers.Timer;

namespace AlreBex.Services.Audio
{
    public class AudioService
    {
        public enum AudioState
        {
            Recording,
            Playing,
            StandBy,
            Pause,
        }

        /// <summary>
        /// Keeps dictation and instruction audio in separate temp wav files; any other value falls
        /// back to the dictation name.
        /// </summary>
        public enum AudioType
        {
            Dictation,
            Instruction,
        }

        public enum AudioMode
        {
            Insertion,
            Overwrite,
        }

        private PlatformAudioService? platformAudioService;
        /// <summary>
        /// Changing this after construction changes TempFileName, but the platform object keeps the
        /// temp name it was given.
        /// </summary>
        private AudioType currentAudioType;
        private AudioMode currentAudioMode;
        private Timer? positionMoverTimer;

        private string dictationTempFileName = AudioServiceConstants.AUDIO_DICT_TEMP_WAV_FILE;
        private string instructionTempFileName = AudioServiceConstants.AUDIO_INST_TEMP_WAV_FILE;
        /// <summary>
        /// Base name without extension: the temp name in the parameterless constructor, the
        /// caller's name in the other one; GetFinalFileName and GetFinalFilePath add .wav to it.
        /// </summary>
        private string fileName = string.Empty;

        // States
        private bool loaded = false;

        /// <summary>
        /// Cached copies of the platform's total length and current point, refreshed at
        /// construction and by every platform progress event; SetPosition also writes position
        /// directly.
        /// </summary>
        private int duration;
        private int position;

        public AudioState State
        {
            get { return platformAudioService?.State ?? AudioState.StandBy; }
        }

        public string TempFileName
        {
            get { return GetTempFileNameWithoutExtension(); }
        }

        public string FinalFileName
        {
            get { return fileName; }
        }

        public AudioType CurrentAudioType
        {
            get { return currentAudioType; }
            set { currentAudioType = value; }
        }

        public AudioMode CurrentAudioMode
        {
            get { return currentAudioMode; }
            set { currentAudioMode = value; }
        }

        public bool Loaded
        {
            get { return loaded; }
        }

        public int Duration => duration;
        public int Position => position;

        public event Action<int, int>? OnProgressUpdated;
        public event Action<int>? OnAudioPeakChanged;
        public event Action? OnPlaybackFinished;
        public event Action<AudioState>? OnStateChanged;
        public event Action? OnLoadingFinished;

        /// <summary>
        /// No final file here: fileName is set to the temp name, so GetFinalFilePath points at the
        /// temp wav itself.
        /// </summary>
        public AudioService(AudioType audioType = AudioType.Dictation)
        {
            currentAudioType = audioType;
            fileName = GetTempFileNameWithoutExtension();
            // currentAudioType is assigned first because the temp name passed here depends on it.
            platformAudioService = new PlatformAudioService(GetTempFileNameWithoutExtension());

            platformAudioService.OnStateChanged += (state) =>
            {
                OnStateChanged?.Invoke(state);
            };

            // The cached fields are updated before re-raising, so subscribers that read Position
            // or Duration see the new values.
            platformAudioService.OnProgressUpdated += (totalTime, flowTime) =>
            {
                position = flowTime;
                duration = totalTime;
                OnProgressUpdated?.Invoke(totalTime, flowTime);
            };

            platformAudioService.OnAudioPeakChanged += (volume) =>
            {
                OnAudioPeakChanged?.Invoke(volume);
            };

            platformAudioService.OnPlaybackFinished += () =>
            {
                OnPlaybackFinished?.Invoke();
            };

            position = platformAudioService.GetCurrentPosition();
            duration = platformAudioService.GetDuration();

            loaded = true;
            OnLoadingFinished?.Invoke();
        }

        /// <summary>
        /// If the final name's wav exists in the audio cache, the platform object copies it over
        /// the temp file, so Position and Duration both start at that file's length.
        /// </summary>
        public AudioService(string fileName, AudioType audioType = AudioType.Dictation)
        {
            currentAudioType = audioType;
            this.fileName = fileName;
            platformAudioService = new PlatformAudioService(GetTempFileNameWithoutExtension(), fileName);

            platformAudioService.OnStateChanged += (state) =>
            {
                OnStateChanged?.Invoke(state);
            };

            platformAudioService.OnProgressUpdated += (totalTime, flowTime) =>
            {
                position = flowTime;
                duration = totalTime;
                OnProgressUpdated?.Invoke(totalTime, flowTime);
            };

            platformAudioService.OnAudioPeakChanged += (volume) =>
            {
                OnAudioPeakChanged?.Invoke(volume);
            };

            platformAudioService.OnPlaybackFinished += () =>
            {
                OnPlaybackFinished?.Invoke();
            };

            position = platformAudioService.GetCurrentPosition();
            duration = platformAudioService.GetDuration();

            loaded = true;
            OnLoadingFinished?.Invoke();
        }

        /// <summary>
        /// insertPosition is where new audio is spliced into an existing recording, in the same
        /// units as Position; the platform ignores this call while it is already recording.
        /// </summary>
        public void StartRecording(int insertPosition = 0)
        {
            platformAudioService?.StartRecording(insertPosition);
        }

        public void StopRecording()
        {
            platformAudioService?.StopRecording();
        }

        public void PlayAudio()
        {
            platformAudioService?.PlayAudio();
        }

        public void PausePlaying()
        {
            platformAudioService?.PausePlaying();
        }

        public void StopPlaying()
        {
            platformAudioService?.StopPlaying();
        }

        public void ReleasePlayer()
        {
            platformAudioService?.ReleasePlayer();
        }

        public void StartMovingForward()
        {
            StartPositionMoverTimer();
        }

        public void StartMovingBackward()
        {
            StartPositionMoverTimer(true);
        }

        public void StopMoving()
        {
            StopPositionMoverTimer();
        }

        /// <summary>
        /// The cached position is set first because the mover timer reads it back on its next tick;
        /// the platform seeks only a playing player and otherwise keeps the value for the next
        /// PlayAudio.
        /// </summary>
        public void SetPosition(int position)
        {
            this.position = position;
            platformAudioService?.SetPosition(position);
        }

        public string GetFinalFileName()
        {
            return $"{FinalFileName}.wav";
        }

        public string GetFinalFilePath()
        {
            return AudioServiceConstants.GetFilePath(FinalFileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV);
        }

        private string GetTempFileNameWithoutExtension()
        {
            switch (currentAudioType)
            {
                case AudioType.Dictation:
                    return dictationTempFileName;
                case AudioType.Instruction:
                    return instructionTempFileName;
                default:
                    return dictationTempFileName;
            }
        }

        // Démarre un Timer qui bouge la position pour mimic AudioTrack
        private void StartPositionMoverTimer(bool rewind = false)
        {
            // Tick counter captured by the handler, so each new timer restarts at the smallest
            // step.
            int positionMoverTimerElapses = 0;

            positionMoverTimer = new Timer(50); // 50 ms pour un mouvement régulier
            positionMoverTimer.Elapsed += (s, e) =>
            {
                if (rewind)
                {
                    // The backward step grows the longer the move lasts: 100 for ticks 0 to 40,
                    // then 300, then 600, and 1000 after tick 120; at 50 ms per tick that is about
                    // 2, 4 and 6 seconds of holding.
                    int delta = 100;
                    if (positionMoverTimerElapses > 120)
                    {
                        delta = 1000;
                    }
                    else if (positionMoverTimerElapses > 80)
                    {
                        delta = 600;
                    }
                    else if (positionMoverTimerElapses > 40)
                    {
                        delta = 300;
                    }

                    int newPosbkw = position - delta;
                    // Clamped at zero, e.g. position 250 minus a step of 300 gives 0.
                    if (newPosbkw < 0) newPosbkw = 0;
                    SetPosition(newPosbkw);
                }
                else
                {
                    // Forward steps use the same thresholds with larger values: 200, then 600, 800
                    // and 1000 per tick.
                    int delta = 200;
                    if (positionMoverTimerElapses > 120)
                    {
                        delta = 1000;
                    }
                    else if (positionMoverTimerElapses > 80)
                    {
                        delta = 800;
                    }
                    else if (positionMoverTimerElapses > 40)
                    {
                        delta = 600;
                    }

                    int newPosfwd = position + delta;
                    // Clamped to the cached duration; with a duration of 0 the position stays at
                    // 0.
                    if (newPosfwd > duration) newPosfwd = duration;
                    SetPosition(newPosfwd);
                }

                // Raised here because SetPosition produces no platform progress event; like the
                // rest of this handler it runs on a thread-pool thread, not the UI thread.
                OnProgressUpdated?.Invoke(duration, position);
                positionMoverTimerElapses++;
            };

            positionMoverTimer.Start();
        }

        private void StopPositionMoverTimer()
        {
            // Clearing the field lets the next start create a new timer with its own tick counter.
            positionMoverTimer?.Stop();
            positionMoverTimer = null;
        }
    }
}
