using System.Text;

namespace AlreBex.Services.Audio;

public static class WavFileHelper
{
    /// <summary>
    /// Bytes of audio per second. With the defaults, 16000 * 16 * 1 / 8 = 32000.
    /// </summary>
    public static long GetByteRate()
    {
        return GetSampleRate() * GetBitsPerSample() * GetNumChannels() / 8;
    }

    /// <summary>
    /// Same product in bits, with no division. With the defaults, 16000 * 16 * 1 = 256000.
    /// </summary>
    public static int GetBitRate()
    {
        return GetSampleRate() * GetBitsPerSample() * GetNumChannels();
    }

    /// <summary>
    /// Read from app preferences each call, so a changed setting affects later header and length
    /// math.
    /// </summary>
    public static int GetSampleRate()
    {
        return Preferences.Get("SAMPLERATE", AudioServiceConstants.AUDIO_SAMPLERATE);
    }

    public static int GetNumChannels()
    {
        return Preferences.Get("CHANNELS", AudioServiceConstants.AUDIO_NB_CHANNELS);
    }

    public static int GetBitsPerSample()
    {
        return Preferences.Get("BPS", AudioServiceConstants.AUDIO_RECORDER_BPP);
    }

    /// <summary>
    /// Writes the canonical 44-byte PCM header at the stream's current position. Multi-byte fields
    /// are little-endian, and only the low 32 bits of each long are kept.
    /// </summary>
    public static void WriteWaveFileHeader(
        FileStream outFile, long totalAudioLen,
        long totalDataLen, long sampleRate, long byteRate)
    {
        var header = new byte[44];

        // Construire l'en-tête WAV
        Encoding.ASCII.GetBytes("RIFF").CopyTo(header, 0);
        // The RIFF chunk size is the file length minus 8, which is the audio length plus 36.
        header[4] = (byte)(totalDataLen & 0xff);
        header[5] = (byte)((totalDataLen >> 8) & 0xff);
        header[6] = (byte)((totalDataLen >> 16) & 0xff);
        header[7] = (byte)((totalDataLen >> 24) & 0xff);

        Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(header, 8);
        // The fmt chunk body is 16 bytes for PCM. Bytes 17-19 stay zero from the array
        // initialisation.
        header[16] = 16;
        // Format tag 1 means uncompressed PCM.
        header[20] = 1;
        // The channel count only takes its low byte; byte 23 holds the high byte.
        header[22] = (byte)GetNumChannels();
        header[23] = 0;

        header[24] = (byte)(sampleRate & 0xff);
        header[25] = (byte)((sampleRate >> 8) & 0xff);
        header[26] = (byte)((sampleRate >> 16) & 0xff);
        header[27] = (byte)((sampleRate >> 24) & 0xff);

        header[28] = (byte)(byteRate & 0xff);
        header[29] = (byte)((byteRate >> 8) & 0xff);
        header[30] = (byte)((byteRate >> 16) & 0xff);
        header[31] = (byte)((byteRate >> 24) & 0xff);

        // Block align is bytes per sample frame across all channels: 1 * 16 / 8 = 2 with the
        // defaults.
        header[32] = (byte)(GetNumChannels() * GetBitsPerSample() / 8);
        header[33] = 0;
        header[34] = (byte)GetBitsPerSample();
        header[35] = 0;
        Encoding.ASCII.GetBytes("data").CopyTo(header, 36);
        header[40] = (byte)(totalAudioLen & 0xff);
        header[41] = (byte)((totalAudioLen >> 8) & 0xff);
        header[42] = (byte)((totalAudioLen >> 16) & 0xff);
        header[43] = (byte)((totalAudioLen >> 24) & 0xff);

        // Écrire directement dans le flux
        outFile.Write(header, 0, header.Length);
    }


    /// <summary>
    ///     Met à jour l'en-tête WAV du fichier.
    /// </summary>
    public static void RewriteWaveHeader(string filePath)
    {
        // The file must already exist. Only the first 44 bytes are overwritten; the audio after
        // them is untouched.
        using (var outStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite))
        {
            // Files shorter than a header are left as they are.
            if (outStream.Length < 44) // L'en-tête WAV a une taille de 44 octets
            {
                return;
            }

            // Taille des données audio actuelles
            var audioLength = outStream.Length - 44;
            var dataLength = audioLength + 36;
            var sampleRate = GetSampleRate();
            var byteRate = GetByteRate();

            // Met à jour l'en-tête WAV
            outStream.Seek(0, SeekOrigin.Begin); // Replacer au début du fichier
            WriteWaveFileHeader(outStream, audioLength, dataLength, sampleRate, byteRate);
        }
    }


    /// <summary>
    ///     Insère un fichier WAV à une position spécifique dans un autre.
    /// </summary>
    public static string InsertWavFile(string inFile, string fromFile, long position)
    {
        // The result goes to a separate file whose path is returned. The original files are not
        // modified.
        var backupFile = AudioServiceConstants.GetFilePath($"{inFile}{AudioServiceConstants.WAVFILEHELPER_SUFFIX_TEMP_FILE}", AudioServiceConstants.AUDIO_FILE_EXT_WAV);
        try
        {
            using (var backupStream = new FileStream(backupFile, FileMode.Create))
            {
                using (var sourceFileStream =
                       new FileStream(AudioServiceConstants.GetFilePath(inFile, AudioServiceConstants.AUDIO_FILE_EXT_WAV), FileMode.Open))
                {
                    using (var insertFileStream =
                           new FileStream(AudioServiceConstants.GetFilePath(fromFile, AudioServiceConstants.AUDIO_FILE_EXT_WAV), FileMode.Open))
                    {
                        var sourceAudioLength = sourceFileStream.Length - 44; // Audio sans en-tête
                        var insertAudioLength = insertFileStream.Length - 44; // Audio sans en-tête

                        // Position de l'insertion en bytes
                        var positionInBytes = MakeItEven((long)Math.Round(position * GetByteRate() / 1000m));

                        // L'insertion doit se faire au début, mais après 44 octets à chaque fois
                        if (positionInBytes > sourceAudioLength)
                            positionInBytes = sourceAudioLength;

                        var finalPartLength = sourceAudioLength - positionInBytes;

                        // Nouvelle longueur totale
                        var totalAudioLength = sourceAudioLength + insertAudioLength;

                        // Écrire un nouvel en-tête WAV
                        WriteWaveFileHeader(
                            backupStream,
                            totalAudioLength,
                            totalAudioLength + 36,
                            GetSampleRate(),
                            GetByteRate());

                        // Copier les données jusqu'à la position d'insertion
                        CopyFileSection(sourceFileStream, backupStream, 44, positionInBytes);

                        // Ajouter le fichier source à insérer
                        CopyFileSection(insertFileStream, backupStream, 44, insertAudioLength);

                        // Copier la dernière partie des données après l'insertion
                        CopyFileSection(sourceFileStream, backupStream, 44 + positionInBytes, finalPartLength);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure is rethrown as a plain Exception that carries only the original message.
            throw new Exception($"Erreur lors de l'insertion du fichier WAV : {ex.Message}");
        }

        return backupFile;
    }

    /// <summary>
    /// Seeks to startPosition first, so the caller's stream position does not matter. If the source
    /// ends early, it copies fewer than length bytes without signalling it.
    /// </summary>
    private static void CopyFileSection(FileStream source, FileStream destination, long startPosition, long length)
    {
        byte[] buffer = new byte[4096]; // Lecture par blocs
        source.Seek(startPosition, SeekOrigin.Begin);
        long remainingBytes = length;

        while (remainingBytes > 0)
        {
            int chunkSize = source.Read(buffer, 0, (int)Math.Min(buffer.Length, remainingBytes));
            if (chunkSize <= 0) break;

            destination.Write(buffer, 0, chunkSize);
            remainingBytes -= chunkSize;
        }
    }


    public static string DeletePartOfFile(string fileName, long start, long end)
    {
        // Swapping the bounds lets callers pass them in either order.
        if (end < start)
        {
            (start, end) = (end, start);
        }
        var filePath = AudioServiceConstants.GetFilePath(fileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV);
        var backupPath = $"{filePath}{AudioServiceConstants.WAVFILEHELPER_SUFFIX_TEMP_FILE}";

        try
        {
            using (var input = new FileStream(filePath, FileMode.Open))
            using (var output = new FileStream(backupPath, FileMode.Create))
            {
                var totalAudioLen = input.Length - 44;
                // Integer division truncates before the even rounding. For example, 1001 ms gives
                // 32032 bytes.
                var positionToRemoveStart = MakeItEven(start * GetByteRate() / 1000);
                var positionToRemoveEnd = MakeItEven(end * GetByteRate() / 1000);

                var partLengthToRemove = positionToRemoveEnd - positionToRemoveStart;

                // Both bounds must fall within the audio data, otherwise an exception is thrown
                // and wrapped below.
                if (totalAudioLen < positionToRemoveStart || totalAudioLen < positionToRemoveEnd)
                    throw new Exception("La position de suppression dépasse la taille du fichier.");

                // Écrire l'en-tête WAV
                WriteWaveFileHeader(output, totalAudioLen - partLengthToRemove,
                    // Taille mise à jour des données
                    totalAudioLen - partLengthToRemove + 36, // Taille totale du fichier
                    GetSampleRate(), // Taux d'échantillonnage
                    GetByteRate()); // Débit binaire

                input.Seek(44, SeekOrigin.Begin);
                // Copier la première partie (avant la suppression)
                CopyFileSection(input, output, 44, positionToRemoveStart);
                // Copier la dernière partie (après la suppression)
                CopyFileSection(input, output, 44 + positionToRemoveEnd, totalAudioLen - positionToRemoveEnd);
            }
        }
        catch (Exception ex)
        {
            throw new Exception($"Erreur lors de la suppression d'une partie du fichier WAV : {ex.Message}");
        }

        return backupPath;
    }

    /// <summary>
    /// Keeps only the audio before start and drops the rest. The path is built directly in the
    /// cache directory and written to a .bak file beside it.
    /// </summary>
    public static string DeletePartOfFile(string fileName, long start)
    {
        var filePath = Path.Combine(FileSystem.CacheDirectory, $"{fileName}.wav");
        var backupPath = $"{filePath}{AudioServiceConstants.WAVFILEHELPER_SUFFIX_TEMP_FILE}";

        try
        {
            using (var input = new FileStream(filePath, FileMode.Open))
            using (var output = new FileStream(backupPath, FileMode.Create))
            {
                var fileSize = input.Length - 44;
                var positionToRemove = MakeItEven(start * GetByteRate() / 1000);

                // A start beyond the audio length is rejected.
                if (fileSize < positionToRemove)
                    throw new Exception("La position de suppression dépasse la taille du fichier.");

                // Écrire l'en-tête WAV
                WriteWaveFileHeader(output, positionToRemove, // Taille des données
                    positionToRemove + 36, // Taille totale du fichier
                    GetSampleRate(), // Taux d'échantillonnage
                    GetByteRate()); // Débit binaire

                input.Seek(44, SeekOrigin.Begin);
                // Copier la première partie (avant la suppression)
                CopyFileSection(input, output, 44, positionToRemove);
            }
        }
        catch (Exception ex)
        {
            throw new Exception($"Erreur lors de la suppression du fichier WAV : {ex.Message}");
        }

        return backupPath;
    }

    /// <summary>
    /// Overwrites the first ms of audio with zero bytes, which is silence for signed 16-bit PCM.
    /// With the default 30 ms, that is 30 * 32000 / 1000 = 960 bytes.
    /// </summary>
    public static void SilenceWavStart(string filePath, int ms = 30)
    {
        var bytesToSilence = (int)(GetByteRate() * ms / 1000);

        var fileInfo = new FileInfo(filePath);
        var dataSize = fileInfo.Length - 44;

        // Covers a header-only file and a file shorter than 44 bytes.
        if (dataSize <= 0)
        {
            Console.WriteLine("Fichier trop court, aucun contenu après le header.");
            return;
        }

        // Never writes past the existing data, so the file length does not change.
        int actualBytesToSilence = (int)Math.Min(bytesToSilence, dataSize);

        using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Write))
        {
            fs.Seek(44, SeekOrigin.Begin);
            byte[] silence = new byte[actualBytesToSilence];
            fs.Write(silence, 0, silence.Length);
            Console.WriteLine($"Silence appliqué sur {actualBytesToSilence} octets.");
        }
    }


    /// <summary>
    /// FileMode.Create truncates any existing file of the same name to a header-only file.
    /// </summary>
    public static string CreateEmptyWavFile(string fileName)
    {
        var filePath = AudioServiceConstants.GetFilePath(fileName, AudioServiceConstants.AUDIO_FILE_EXT_WAV);

        using (var outStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        {
            // Longueur des données audio (0 car le fichier est vide)
            long audioLength = 0;

            // Taille totale du fichier (data + en-tête)
            long dataLength = audioLength + 36;

            // Paramètres audio
            long sampleRate = GetSampleRate();
            long byteRate = GetByteRate();

            // Écrire un en-tête WAV valide
            WriteWaveFileHeader(outStream, audioLength, dataLength, sampleRate, byteRate);

            return filePath; // Retourne le chemin du fichier créé
        }
    }

    /// <summary>
    /// Rounds odd values up by one, for example 7 to 8. This keeps byte offsets on 2-byte sample
    /// boundaries.
    /// </summary>
    private static long MakeItEven(long value)
    {
        return value % 2 == 0 ? value : value + 1;
    }

    /// <summary>
    ///     Lit un échantillon audio à une position donnée (en ms) et retourne l'amplitude absolue en pourcentage (0-100)
    /// </summary>
    /// <param name="filePath">Chemin du fichier audio WAV</param>
    /// <param name="msPosition">Position en millisecondes</param>
    /// <param name="windowSizeMs">Taille de la fenêtre en ms (par défaut 100 ms)</param>
    /// <returns>Pic absolu en pourcentage (0 à 100)</returns>
    public static int GetPeakFromWav(string filePath, int msPosition, int windowSizeMs = 100)
    {
        var sampleRate = GetSampleRate();
        // Assumes 2 bytes per frame whatever the channel and bit-depth preferences say.
        var bytesPerSample = 2; // 16-bit mono

        var posInSamples = (int)(msPosition / 1000.0 * sampleRate);
        var windowSizeInSamples = (int)(windowSizeMs / 1000.0 * sampleRate);

        var offsetInBytes = 44 + posInSamples * bytesPerSample;
        try
        {
            using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            // A window that would run past the end of the file yields 0 rather than a partial
            // read.
            if (offsetInBytes + windowSizeInSamples * bytesPerSample > fs.Length)
                return 0;

            fs.Seek(offsetInBytes, SeekOrigin.Begin);
            var buffer = new byte[windowSizeInSamples * bytesPerSample];
            fs.Read(buffer, 0, buffer.Length);

            var maxAmplitude = 0;

            for (var i = 0; i < buffer.Length; i += 2)
            {
                var sample = BitConverter.ToInt16(buffer, i);
                maxAmplitude = Math.Max(maxAmplitude, Math.Abs(sample));
            }

            // Normalisation en pourcentage : amplitude max d'un PCM 16 bits est 32767
            return (int)(maxAmplitude / 32767.0 * 100);
        }
        catch
        {
            // Any I/O or parse error also yields 0.
            return 0;
        }
    }

    /// <summary>
    /// Duration in ms, computed from file size and current preferences rather than the header. For
    /// example, 320044 bytes gives 320000 / 32000 = 10 s, so 10000.
    /// </summary>
    public static int GetDurationFromWav(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return 0;
        }

        // Taille totale du fichier
        var fileSize = new FileInfo(filePath).Length;

        // Données audio seules (on saute l'en-tête 44 octets)
        var dataSize = fileSize - 44;

        // Taux d'échantillonnage (hertz)
        var sampleRate = GetSampleRate();

        // Nombre de bits par échantillon
        var bitsPerSample = GetBitsPerSample();

        // Nombre de canaux
        var channels = GetNumChannels();

        // Nombre d'octets par échantillon
        var bytesPerSample = bitsPerSample / 8 * channels;

        // Integer division makes bytesPerSample 0 when bits per sample is below 8. This guard
        // avoids dividing by zero.
        if (bytesPerSample == 0 || sampleRate == 0) return 0;

        // Durée en secondes
        double durationInSeconds = (double)dataSize / (sampleRate * bytesPerSample);

        // Durée en ms
        return (int)(durationInSeconds * 1000);
    }

    /// <summary>
    /// Both streams are opened for asynchronous I/O. The destination is created or truncated and is
    /// not shared while the copy runs.
    /// </summary>
    public static async Task CopyFileAsync(string sourcePath, string destinationPath)
    {
        using (var sourceStream =
               new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
        using (var destinationStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write,
                   FileShare.None, 4096, true))
        {
            await sourceStream.CopyToAsync(destinationStream);
        }
    }
}
