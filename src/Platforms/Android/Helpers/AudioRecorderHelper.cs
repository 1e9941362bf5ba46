/*
 * StartRecording creates the empty WAV file and starts the recorder, then a background thread
 * keeps reading buffers and appending them to the file, counting bytes and computing each buffer's
 * peak. StopRecording ends that loop, waits for the thread, releases the recorder and rewrites the
 * WAV header. StartRecording must come first, and one recording runs at a time per instance.
 */
using Android.Media;
using AlreBex.Services.Audio;

namespace AlreBex.Platforms.Android.Helpers
{
    /// <summary>
    /// Records the microphone (mono, 16-bit PCM at the WAV helper's sample rate) into a WAV file of
    /// the audio cache, with the peak volume of each read and periodic position updates.
    /// </summary>
    public class AudioRecorderHelper
    {
        private AudioRecord? recorder;
        private Thread? writer;
        /// <summary>
        /// Volatile so the writer thread sees the stop set by StopRecording.
        /// </summary>
        private volatile bool recording;
        private long bytesWritten;
        private int volume;
        private string filePath = string.Empty;

        public event Action<int>? OnAudioPeakChanged;

        public void StartRecording(string fileName, AudioRecordPositionListener listener)
        {
            var sampleRate = WavFileHelper.GetSampleRate();
            // Each read asks for one buffer of the minimum size the device accepts.
            var bufferSize = AudioRecord.GetMinBufferSize(sampleRate, ChannelIn.Mono, Encoding.Pcm16bit);
            filePath = WavFileHelper.CreateEmptyWavFile(fileName);
            bytesWritten = 0;

            recorder = new AudioRecord(AudioSource.Mic, sampleRate, ChannelIn.Mono, Encoding.Pcm16bit, bufferSize);
            recorder.SetRecordPositionUpdateListener(listener);
            // The period is in frames: if the rate were 16000 Hz and UPDATE_TIME 100 ms, the
            // listener would be called every 1600 frames.
            recorder.SetPositionNotificationPeriod(sampleRate * PlatformAudioService.UPDATE_TIME / 1000);
            recorder.StartRecording();
            recording = true;

            writer = new Thread(() => Write(recorder, bufferSize)) { IsBackground = true };
            writer.Start();
        }

        private void Write(AudioRecord source, int bufferSize)
        {
            var buffer = new byte[bufferSize];
            // Append keeps the header the empty file already has at its front.
            using var output = new FileStream(filePath, FileMode.Append, FileAccess.Write);
            while (recording)
            {
                var read = source.Read(buffer, 0, buffer.Length);
                // Zero or an error code skips the round; the loop keeps reading until recording is
                // false.
                if (read <= 0)
                {
                    continue;
                }

                output.Write(buffer, 0, read);
                Interlocked.Add(ref bytesWritten, read);

                var peak = 0;
                // Samples are 16-bit little-endian; i + 1 < read skips a trailing odd byte.
                for (var i = 0; i + 1 < read; i += 2)
                {
                    peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(buffer, i)));
                }
                // Scaled to 0–100: a peak of 16384 gives 50, and -32768 gives 100.
                volume = peak * 100 / 32768;
                // Raised on the writer thread, not the main thread.
                OnAudioPeakChanged?.Invoke(volume);
            }
        }

        public void StopRecording()
        {
            recording = false;
            // Joined before the recorder stops so the last read finishes and the file is closed
            // before its header is rewritten.
            writer?.Join();
            recorder?.Stop();
            recorder?.Release();
            recorder = null;
            WavFileHelper.RewriteWaveHeader(filePath);
        }

        /// <summary>
        /// Length recorded so far, in milliseconds.
        /// </summary>
        public int GetDuration() => (int)(Interlocked.Read(ref bytesWritten) * 1000 / WavFileHelper.GetByteRate());

        public int GetVolume() => volume;
    }
}
