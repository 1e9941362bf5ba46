/*
 * Names, audio format values and WAV header offsets for the audio services, plus path builders for
 * the audio cache directory that DataController supplies.
 */
using AlreBex.Services.Data;

namespace AlreBex.Services.Audio
{
    public static class AudioServiceConstants
    {
        /// <summary>
        /// A static field, not a property, so it keeps the path read once when this class is
        /// initialized.
        /// </summary>
        public static string AUDIOSERVICE_CACHE_DIRECTORY = DataController.CacheAudioServiceDirectory;

        public const string AUDIO_DICT_TEMP_WAV_FILE = "dicttemp";
        public const string AUDIO_INST_TEMP_WAV_FILE = "insttemp";
        public const string AUDIO_RECORDER_TEMP_FILE = "record_temp";
        public const string AUDIO_INSERT_TEMP_WAV_FILE = "inserttemp";
        public const string AUDIO_FILE_EXT_WAV = ".wav";

        public const string WAVFILEHELPER_SUFFIX_TEMP_FILE = ".bak";

        public const int AUDIO_SAMPLERATE = 16_000;
        public const int AUDIO_NB_CHANNELS = 1;
        public const int AUDIO_RECORDER_BPP = 16;
        public const int AUDIO_POSITION_BYTEPERSEC = 28;
        public const int AUDIO_POSITION_DATAS = 32;
        public const int AUDIO_POSITION_DATABLOCKID = 36;
        public const int AUDIO_POSITION_FMT = 12;

        /// <summary>
        /// The extension is appended as given, so it must carry its dot, e.g. ("dicttemp", ".wav")
        /// gives dicttemp.wav in the cache folder.
        /// </summary>
        public static string GetFilePath(string fileName, string extension)
        {
            return Path.Combine(AUDIOSERVICE_CACHE_DIRECTORY, $"{fileName}{extension}");
        }

        public static string GetFilePath(string fileName)
        {
            return Path.Combine(AUDIOSERVICE_CACHE_DIRECTORY, fileName);
        }
    }
}
