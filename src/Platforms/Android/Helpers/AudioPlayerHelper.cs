/*
 * Wraps Android's MediaPlayer for playing cached WAV recordings. StartPlaying or CreateMediaPlayer
 * builds and prepares a player for a file, and the other methods act on the player the caller
 * holds, mostly doing nothing when it is null. Both creators store the resolved path in one shared
 * static field, and GetVolume reads the level from that path. Volume therefore follows the last
 * file opened, not necessarily the player passed in.
 */
using Android.Media;
using AlreBex.Services.Audio;

namespace AlreBex.Platforms.Android.Helpers
{
    public static class AudioPlayerHelper
    {
        /// <summary>
        /// Position is in milliseconds, and any negative value plays from the start. A position at
        /// or beyond the duration restarts from 0: with a 5000 ms file, 7000 seeks to 0.
        /// </summary>
        public static MediaPlayer? StartPlaying(string fileName, int position = -1)
        {
            MediaPlayer player = new MediaPlayer();

            try
            {
                player.SetAudioAttributes(new AudioAttributes.Builder().SetUsage(AudioUsageKind.Media).SetContentType(AudioContentType.Speech).Build());

                string filePath = AudioServiceConstants.GetFilePath(fileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV);

                // Set before SetDataSource, so the field names this file even if opening it fails.
                currentFile = filePath;

                player.SetDataSource(filePath);
                // Prepare is synchronous and must finish before Duration, SeekTo or Start are
                // used.
                player.Prepare();

                if (position > -1)
                {
                    if (position < player.Duration)
                    {
                        player.SeekTo(position);
                    }
                    else
                    {
                        player.SeekTo(0);
                    }
                }

                player.Start();
            }
            catch (IOException)
            {
                // Only IOException is wrapped, once the player is released; other failures
                // propagate and the player is not released.
                player.Release();
                throw new Exception("AudioPlayerHelper: Error reading the audio file.");
            }

            return player;
        }



        /// <summary>
        /// Prepares without starting; playback begins later through JustPlay.
        /// </summary>
        public static MediaPlayer CreateMediaPlayer(string fileName)
        {
            MediaPlayer player = new MediaPlayer();

            try
            {
                player.SetAudioAttributes(new AudioAttributes.Builder().SetUsage(AudioUsageKind.Media).SetContentType(AudioContentType.Speech).Build());

                // Builds the cache-directory path directly instead of through
                // AudioServiceConstants.GetFilePath.
                string filePath = Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, fileName + ".wav");
                currentFile = filePath;

                player.SetDataSource(filePath);
                player.Prepare();
            }
            catch (IOException)
            {
                player.Release();
                throw new Exception("AudioPlayerHelper: Error creating the MediaPlayer.");
            }
            return player;
        }

        public static void JustPlay(MediaPlayer player)
        {
            if (player != null)
            {
                player.Start();
            }
        }



        public static void Release(MediaPlayer player)
        {
            if (player != null)
            {
                player.Release();
            }
        }

        public static void StopPlaying(MediaPlayer? player)
        {
            if (player != null)
            {
                player.Stop();
            }
        }

        public static void PausePlaying(MediaPlayer? player)
        {
            if (player != null)
            {
                player.Pause();
            }
        }

        public static void SeekPlayingTo(MediaPlayer? player, int msec)
        {
            if (player != null)
            {
                player.SeekTo(msec);
            }
        }

        /// <summary>
        /// Returns -1 for a paused or stopped player as well as for null.
        /// </summary>
        public static int GetCurrentPosition(MediaPlayer? player)
        {
            if (player is null || !player.IsPlaying)
            {
                return -1;
            }

            return player.CurrentPosition;
        }

        /// <summary>
        /// Reading Duration can throw in some player states; any exception yields -1.
        /// </summary>
        public static int GetDuration(MediaPlayer? player)
        {
            try
            {
                return player != null ? player.Duration : -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }


        /// <summary>
        /// Shared by every player; each call to StartPlaying or CreateMediaPlayer overwrites it.
        /// </summary>
        static string currentFile = string.Empty;

        public static int GetVolume(MediaPlayer? player)
        {
            if (player is null)
            {
                return 0;
            }
            else
            {
                // Reads the peak from the WAV file on disk at the player's current position, not
                // from the audio output; returns 0 for null.
                return WavFileHelper.GetPeakFromWav(currentFile, player.CurrentPosition, 100);
            }
        }
    }
}
