// Stand-in for Android.Media: the speaker plays a WAV file by the clock, and the microphone reads
// 16-bit PCM at real-time pace from the WAV file named by ALREBEX_MICROPHONE_WAV (silence when none).
using System.Diagnostics;

namespace Android.Media
{
    public enum AudioUsageKind { Media = 1 }

    public enum AudioContentType { Speech = 1 }

    // The speaker plays every sound alike: the attributes are not kept.
    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetUsage(AudioUsageKind usage) => this;
            public Builder SetContentType(AudioContentType contentType) => this;
            public AudioAttributes Build() => new();
        }
    }

    /// <summary>
    /// Plays by the clock: the position runs from the start point while playing, the length comes
    /// from the WAV file's data size, and the completion listener is called at the end.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        public interface IOnCompletionListener
        {
            void OnCompletion(MediaPlayer mp);
        }

        private string? dataSource;
        private readonly Stopwatch clock = new();
        private int startPosition;
        private int duration = -1;
        private IOnCompletionListener? completionListener;
        private Timer? endTimer;
        private bool released;

        public void SetAudioAttributes(AudioAttributes attributes)
        {
        }

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
            {
                throw new IOException("Fichier introuvable : " + path);
            }
            dataSource = path;
        }

        /// <summary>
        /// Unlike Android's MediaPlayer, which decodes many formats, this Prepare reads only a
        /// 44-byte WAV header and takes the byte rate at offset 28, so 176400 data bytes at 44100
        /// bytes a second give a Duration of 4000 ms.
        /// </summary>
        public void Prepare()
        {
            using var file = File.OpenRead(dataSource ?? throw new InvalidOperationException("Aucune source"));
            var header = new byte[44];
            file.ReadExactly(header);
            var byteRate = BitConverter.ToInt32(header, 28);
            duration = byteRate == 0 ? 0 : (int)((file.Length - 44) * 1000 / byteRate);
        }

        public int Duration => duration;

        public bool IsPlaying => clock.IsRunning;

        public int CurrentPosition => Math.Min(duration, startPosition + (int)clock.ElapsedMilliseconds);

        public void SeekTo(int msec)
        {
            var playing = clock.IsRunning;
            startPosition = Math.Clamp(msec, 0, Math.Max(0, duration));
            clock.Reset();
            if (playing) Start();
        }

        public void Start()
        {
            if (released) throw new InvalidOperationException("Lecteur libéré");
            clock.Start();
            endTimer?.Dispose();
            endTimer = new Timer(_ => Complete(), null, Math.Max(0, duration - CurrentPosition), Timeout.Infinite);
        }

        public void Pause()
        {
            startPosition = CurrentPosition;
            clock.Reset();
            endTimer?.Dispose();
        }

        public void Stop() => Pause();

        public void Release()
        {
            Pause();
            released = true;
        }

        public void SetOnCompletionListener(IOnCompletionListener listener) => completionListener = listener;

        private void Complete()
        {
            if (!clock.IsRunning) return;
            startPosition = duration;
            clock.Reset();
            completionListener?.OnCompletion(this);
        }
    }

    public enum AudioSource { Mic = 1 }

    public enum ChannelIn { Mono = 16 }

    public enum Encoding { Pcm16bit = 2 }

    /// <summary>
    /// The microphone: reads return the PCM of the WAV file named by ALREBEX_MICROPHONE_WAV (looped),
    /// or silence, no faster than real time; periodic notifications follow the frames read.
    /// </summary>
    public class AudioRecord : Java.Lang.Object
    {
        public interface IOnRecordPositionUpdateListener
        {
            /// <summary>
            /// Only periodic notifications are sent in this stub; OnMarkerReached is never called,
            /// as no marker position can be set.
            /// </summary>
            void OnMarkerReached(AudioRecord recorder);
            void OnPeriodicNotification(AudioRecord recorder);
        }

        private readonly int sampleRate;
        private readonly byte[] source;
        private long sourceOffset;
        private long framesRead;
        private long framesNotified;
        private int notificationPeriod;
        private IOnRecordPositionUpdateListener? listener;
        private readonly Stopwatch clock = new();
        private bool recording;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            sampleRate = sampleRateInHz;
            var wav = Environment.GetEnvironmentVariable("ALREBEX_MICROPHONE_WAV");
            source = !string.IsNullOrEmpty(wav) && File.Exists(wav) ? File.ReadAllBytes(wav)[44..] : [];
        }

        /// <summary>
        /// Android asks the device for this size, but the stub always gives a tenth of a second of
        /// 16-bit mono, so 44100 Hz gives 8820 bytes.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat) => sampleRateInHz / 10 * 2;

        public void SetRecordPositionUpdateListener(IOnRecordPositionUpdateListener? listener) => this.listener = listener;

        public int SetPositionNotificationPeriod(int periodInFrames)
        {
            notificationPeriod = periodInFrames;
            return 0;
        }

        public void StartRecording()
        {
            recording = true;
            clock.Start();
        }

        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            if (!recording) return -3;

            // Waits until the clock has caught up with the frames asked for.
            var frames = sizeInBytes / 2;
            var due = (framesRead + frames) * 1000 / sampleRate;
            var wait = due - clock.ElapsedMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);

            for (var i = 0; i < frames * 2; i++)
            {
                audioData[offsetInBytes + i] = source.Length == 0 ? (byte)0 : source[sourceOffset++ % source.Length];
            }
            framesRead += frames;

            while (listener != null && notificationPeriod > 0 && framesRead - framesNotified >= notificationPeriod)
            {
                framesNotified += notificationPeriod;
                listener.OnPeriodicNotification(this);
            }
            return frames * 2;
        }

        public void Stop()
        {
            recording = false;
            clock.Stop();
        }

        public void Release() => Stop();
    }
}
