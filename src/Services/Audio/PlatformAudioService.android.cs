/*
 * Android recorder and MediaPlayer back end working on a temp wav in the audio cache. The first
 * recording is written straight into the temp file. Once audio exists, either loaded from the
 * final file or recorded before, each new take goes into a separate insert file. WavFileHelper
 * splices that file into the temp file at insertPosition when recording stops, and the temp file
 * is then copied over the final file if one was named. Playback starts a new MediaPlayer at
 * playPosition, with a 100 ms timer publishing position, duration and peak.
 */
using Android.Media;
using AlreBex.Platforms.Android.Helpers;
using Timer = System.Timers.Timer;

namespace AlreBex.Services.Audio
{
    public class PlatformAudioService
    {
        /// <summary>
        /// Changed only through SetState, which also raises OnStateChanged.
        /// </summary>
        private AudioService.AudioState state = AudioService.AudioState.StandBy;

        public const int UPDATE_TIME = 100;
        private AudioRecorderHelper? recorder;
        private MediaPlayer? player;

        private string tempFileName = string.Empty;
        private string finalFileName = string.Empty;
        private Timer? updateTimer;

        private int totalTime;
        private int flowTime;
        /// <summary>
        /// Snapshots taken by StartRecording, to which the listener adds the recorder's duration;
        /// e.g. 10000 of existing audio, an insert at 4000 and 3000 recorded so far report
        /// totalTime 13000 and flowTime 7000.
        /// </summary>
        private int tempFlowTime;
        private int tempTotalTime;
        private int insertPosition;

        /// <summary>
        /// Where the next PlayAudio starts; set by SetPosition, pausing, stopping a playing player,
        /// the end of a recording and the end of playback.
        /// </summary>
        private int playPosition;
        private bool isRecording;

        /// <summary>
        /// Once true, recordings go through the insert file instead of being written straight into
        /// the temp file.
        /// </summary>
        private bool hasAlreadyDictateRecorded;

        public AudioService.AudioState State
        {
            get { return state; }
        }

        public event Action<int, int>? OnProgressUpdated;
        public event Action<int>? OnAudioPeakChanged;
        public event Action? OnPlaybackFinished;
        public event Action<AudioService.AudioState>? OnStateChanged;
        public event Action? OnLoadingFinished;

        public PlatformAudioService(string tempFileName)
        {
            this.tempFileName = tempFileName;
            OnLoadingFinished?.Invoke();
        }

        public PlatformAudioService(string tempFileName, string finalFileName)
        {
            this.tempFileName = tempFileName;
            this.finalFileName = finalFileName;
            // All edits happen on the temp copy; without an existing final wav the counters stay 0
            // and the first recording writes the temp file directly.
            if (File.Exists(AudioServiceConstants.GetFilePath(finalFileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV)))
            {
                File.Copy(AudioServiceConstants.GetFilePath(finalFileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV),
                    AudioServiceConstants.GetFilePath(tempFileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV), true);

                // Progress starts at the end of the loaded audio, while playPosition stays 0 so
                // playback begins at the start.
                insertPosition = flowTime = totalTime = WavFileHelper.GetDurationFromWav(AudioServiceConstants.GetFilePath(tempFileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV));
                hasAlreadyDictateRecorded = true;
            }

            OnLoadingFinished?.Invoke();
        }

        public void StartRecording(int insertPos)
        {
            if (isRecording)
                return;

            insertPosition = flowTime = tempFlowTime = insertPos;
            tempTotalTime = totalTime;

            recorder = new AudioRecorderHelper();

            recorder.OnAudioPeakChanged += (peak) =>
            {
                OnAudioPeakChanged?.Invoke(peak);
            };

            if (!hasAlreadyDictateRecorded)
            {
                // On each callback the listener recomputes both counters from the snapshots, then
                // raises progress.
                recorder.StartRecording(tempFileName, new AudioRecordPositionListener(() =>
                {
                    try
                    {
                        // Any exception here, including one caused by StopRecording having set
                        // recorder to null, is only logged, and progress is still raised with the
                        // previous values.
                        totalTime = tempTotalTime + recorder.GetDuration();
                        flowTime = tempFlowTime + recorder.GetDuration();
                    }
                    catch (Exception ex) 
                    { 
                        Console.WriteLine(ex);
                    }
                    ProgressUpdated();
                }));
            }
            else
            {
                insertPosition = insertPos;
                // The new take goes to the insert file, so the existing temp audio stays untouched
                // until the splice.
                recorder.StartRecording(AudioServiceConstants.AUDIO_INSERT_TEMP_WAV_FILE, new AudioRecordPositionListener(() =>
                {
                    try
                    {
                        totalTime = tempTotalTime + recorder.GetDuration();
                        flowTime = tempFlowTime + recorder.GetDuration();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    ProgressUpdated();
                }));
            }

            SetState(AudioService.AudioState.Recording);
            isRecording = true;
        }

        public void StopRecording()
        {
            if (!isRecording || recorder == null)
                return;

            // Counters are computed after the recorder stops so its full length counts, and
            // playPosition moves to the end of the new take.
            recorder.StopRecording();
            totalTime = tempTotalTime + recorder.GetDuration();
            playPosition = flowTime = tempFlowTime + recorder.GetDuration();
            ProgressUpdated();

            // GetVolume returns 0 from here on.
            recorder = null;

            if (hasAlreadyDictateRecorded)
            {
                try
                {
                    // InsertWavFile takes names without extension and returns the merged file's
                    // path, which is copied over the temp wav and then deleted; a failure in
                    // either step is only logged, and the stop carries on.
                    var resultPath = WavFileHelper.InsertWavFile(
                        tempFileName,          // sans extension
                        AudioServiceConstants.AUDIO_INSERT_TEMP_WAV_FILE,   // sans extension
                        insertPosition);

                    // 📂 Copier le fichier en sortie vers le .wav temporaire
                    try
                    {
                        File.Copy(resultPath, AudioServiceConstants.GetFilePath(tempFileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV), true);
                        File.Delete(resultPath);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
                catch (Exception ex) 
                {
                    Console.WriteLine(ex);
                }
            }

            isRecording = false;
            SetState(AudioService.AudioState.StandBy);

            hasAlreadyDictateRecorded = true;

            // The parameterless constructor leaves finalFileName empty, so this copy happens only
            // for a named final file; its exceptions are not caught.
            if (finalFileName != string.Empty)
            {
                File.Copy(AudioServiceConstants.GetFilePath(tempFileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV),
                    AudioServiceConstants.GetFilePath(finalFileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV), true);
            }
        }

        public void PlayAudio()
        {

            // E.g. a new service whose first recording hasn't been made yet throws here.
            if (!File.Exists(AudioServiceConstants.GetFilePath(tempFileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV)))
            {
                throw new Exception("Le fichier audio n'existe pas : " + tempFileName);
            }

            // Any earlier player is released first; if it was playing, its position becomes
            // playPosition, so PlayAudio during playback continues from the same point with a new
            // player.
            StopPlaying();
            player = AudioPlayerHelper.StartPlaying(tempFileName, playPosition);
            player.SetOnCompletionListener(new MyCompletionListener(() =>
            {
                Console.WriteLine("Fin de lecture");
                StopPlaying();
                // Every cursor moves to totalTime, so the next PlayAudio starts at the end unless
                // SetPosition moves it.
                flowTime = insertPosition = playPosition = totalTime;
                ProgressUpdated();
                SetState(AudioService.AudioState.StandBy);
                OnPlaybackFinished?.Invoke();
            }));

            SetState(AudioService.AudioState.Playing);
            StartUpdateTimer(tempFileName);
        }

        /// <summary>
        /// The paused player is kept; the next PlayAudio releases it through StopPlaying and starts
        /// a new player at playPosition.
        /// </summary>
        public void PausePlaying()
        {
            StopUpdateTimer();
            if (player != null)
            {
                playPosition = player.CurrentPosition;
                player.Pause();
            }
            SetState(AudioService.AudioState.StandBy);
        }

        public void StopPlaying()
        {
            if (player != null)
            {
                // A paused player keeps the position taken at the pause or set since.
                if (player.IsPlaying)
                {
                    playPosition = player.CurrentPosition;
                }
                player.Stop();
                player.Release();
                player = null;
            }
            StopUpdateTimer();
            SetState(AudioService.AudioState.StandBy);
        }

        public void ReleasePlayer()
        {
            if (player != null)
            {
                player = null;
            }
        }

        public int GetCurrentPosition()
        {
            return flowTime; // temps du fichier final
        }

        public int GetDuration()
        {
            return totalTime; // durée totale du fichier final
        }

        public int GetVolume()
        {
            if (recorder == null) return 0;

            return recorder.GetVolume();
        }

        public void SetPosition(int position)
        {
            // Only a playing player is sought; otherwise the value waits for the next PlayAudio.
            playPosition = position;
            if (player != null && player.IsPlaying)
            {
                AudioPlayerHelper.SeekPlayingTo(player, position);
            }
        }

        private void ProgressUpdated()
        {
            OnProgressUpdated?.Invoke(totalTime, flowTime);
        }

        private void SetState(AudioService.AudioState state)
        {
            this.state = state;
            OnStateChanged?.Invoke(state);
        }

        private void StartUpdateTimer(string filePath)
        {
            // Elapsed runs on a thread-pool thread every 100 ms; ticks while the player is paused
            // or gone publish nothing.
            updateTimer = new Timer(UPDATE_TIME);
            updateTimer.Elapsed += (s, e) =>
            {
                if (player != null && player.IsPlaying)
                {
                    int playerCurrentTime = player.CurrentPosition;
                    int playerTotalTime = player.Duration;

                    // During playback the counters follow the MediaPlayer, so totalTime becomes
                    // the player's Duration.
                    totalTime = playerTotalTime;
                    flowTime = insertPosition = playerCurrentTime;
                    ProgressUpdated();

                    int peak = AudioPlayerHelper.GetVolume(player);
                    OnAudioPeakChanged?.Invoke(peak);
                }
            };
            updateTimer.Start();
        }

        private void StopUpdateTimer()
        {
            updateTimer?.Stop();
            updateTimer = null;
        }
    }
}
