/*
 * Static helpers around the .NET MAUI FileSystem app data and cache directories. They cover three
 * app-data folders (Dictations, Sites, Settings) and two cache folders (AudioService, OutBox), all
 * of which PrepareStorage creates; it also empties the two cache folders. Settings and site lists
 * are stored as UTF-8 JSON with Newtonsoft.Json, and read or write failures are rethrown as plain
 * exceptions whose message carries only the file name. Copy and move helpers do nothing when the
 * source file is missing, and the folder-specific variants keep the source file name.
 */
using Newtonsoft.Json;
using AlreBex.Objects;

namespace AlreBex.Services.Data
{
    public static class DataController
    {
        /// <summary>
        /// Each of these paths is rebuilt from FileSystem on every read.
        /// </summary>
        public static string AppDataDictationsDirectory
        {
            get { return Path.Combine(FileSystem.AppDataDirectory, "Dictations"); }
        }
        public static string AppDataSitesDirectory
        {
            get { return Path.Combine(FileSystem.AppDataDirectory, "Sites"); }
        }

        public static string AppDataSettingsDirectory
        {
            get { return Path.Combine(FileSystem.AppDataDirectory, "Settings"); }
        }

        public static string CacheAudioServiceDirectory
        {
            get { return Path.Combine(FileSystem.CacheDirectory, "AudioService"); }
        }

        public static string CacheOutBoxDirectory
        {
            get { return Path.Combine(FileSystem.CacheDirectory, "OutBox"); }
        }

        /// <summary>
        /// The save methods need these folders to exist, since File.WriteAllText does not create
        /// them. Folders are only created when missing, but both cache folders are emptied on every
        /// call, so any temp wav left from earlier is deleted.
        /// </summary>
        public static void PrepareStorage()
        {
            if (!Directory.Exists(AppDataDictationsDirectory))
            {
                Directory.CreateDirectory(AppDataDictationsDirectory);
            }

            if (!Directory.Exists(AppDataSitesDirectory))
            {
                Directory.CreateDirectory(AppDataSitesDirectory);
            }

            if (!Directory.Exists(AppDataSettingsDirectory))
            {
                Directory.CreateDirectory(AppDataSettingsDirectory);
            }


            if (!Directory.Exists(CacheAudioServiceDirectory))
            {
                Directory.CreateDirectory(CacheAudioServiceDirectory);
            }
            // The full cache path is passed on; Path.Combine returns a rooted second argument
            // unchanged, so EmptyDirectoryFromCache still empties this same folder.
            EmptyCacheAudioService();

            if (!Directory.Exists(CacheOutBoxDirectory))
            {
                Directory.CreateDirectory(CacheOutBoxDirectory);
            }
            EmptyCacheOutbox();
        }

        /// <summary>
        /// Returns null when the file is missing; a read or parse error becomes a new exception
        /// without the original as its inner exception.
        /// </summary>
        public static Settings? GetFromAppDataSettings(string fileName)
        {
            string filePath = Path.Combine(AppDataSettingsDirectory, fileName);

            if (File.Exists(filePath))
            {
                Settings? settings;
                try
                {
                    settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(filePath, System.Text.Encoding.UTF8));
                }
                catch
                {
                    throw new Exception($"Impossible de lire le fichier et/ou déserialiser l'objet. fichier : {fileName}");
                } 
                return settings; 
            }
            else
            {
                return null;
            }    
        }

        /// <summary>
        /// Same pattern as the settings reader, for a JSON array of sites.
        /// </summary>
        public static List<Site>? GetFromAppDataSites(string fileName)
        {
            string filePath = Path.Combine(AppDataSitesDirectory, fileName);

            if (File.Exists(filePath))
            {
                List<Site>? sites;
                try
                {
                    sites = JsonConvert.DeserializeObject<List<Site>>(File.ReadAllText(filePath, System.Text.Encoding.UTF8));
                }
                catch
                {
                    throw new Exception($"Impossible de lire le fichier et/ou déserialiser l'objet. fichier : {fileName}");
                }
                return sites;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads from the app data root, not a subfolder; a missing file gives an empty string, the
        /// same result as an empty file.
        /// </summary>
        public static string GetStrFromAppData(string fileName)
        {
            string filePath = Path.Combine(FileSystem.AppDataDirectory, fileName);

            if (File.Exists(filePath))
            {
                string str;
                try
                {
                    str = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                }
                catch
                {
                    throw new Exception($"Impossible de lire le fichier et/ou déserialiser l'objet. fichier : {fileName}");
                }
                return str;
            }
            else
            {
                return "";
            }
        }

        public static string GetFilePathFromAppDataDictations(string fileName)
        {
            return Path.Combine(AppDataDictationsDirectory, fileName);
        }

        /// <summary>
        /// Writes synchronously and wraps true in a completed task. The folder must already exist,
        /// and any write error is logged, then rethrown without its details.
        /// </summary>
        public static async Task<bool> SaveInAppData(string directory, string fileName, string text)
        {
            string filePath = Path.Combine(directory, fileName);
            try
            {
                File.WriteAllText(filePath, text, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw new Exception($"Impossible d'écrire dans le fichier.");
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// A string argument binds to the text overload above, so only non-string objects are
        /// serialized here, with default settings and no indentation.
        /// </summary>
        public static async Task<bool> SaveInAppData(string directory, string fileName, object obj)
        {
            string filePath = Path.Combine(directory, fileName);
            try
            {
                string jsonStr = JsonConvert.SerializeObject(obj);
                File.WriteAllText(filePath, jsonStr, System.Text.Encoding.UTF8);
            }
            catch (Exception ex) 
            { 
                Console.WriteLine(ex.Message);
                throw new Exception($"Impossible d'écrire dans le fichier.");
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Passing the same fileName to GetFromAppDataSettings reads the data back.
        /// </summary>
        public static async Task<bool> SaveInAppDataSettings(string fileName, Settings settings)
        {
            return await SaveInAppData(AppDataSettingsDirectory, fileName, settings);
        }

        public static async Task<bool> SaveInAppDataSites(string fileName, List<Site> sites)
        {
            return await SaveInAppData(AppDataSitesDirectory, fileName, sites);
        }

        /// <summary>
        /// Overwrites by default; a missing source is skipped without error.
        /// </summary>
        public static void CopyToAppData(string sourceFilePath, string destFileName, bool overwrite = true)
        {
            if (File.Exists(sourceFilePath))
            {
                File.Copy(sourceFilePath, Path.Combine(FileSystem.AppDataDirectory, destFileName), overwrite);
            }
        }

        /// <summary>
        /// Keeps the source file name, e.g. a source ending in a.wav becomes Dictations/a.wav.
        /// </summary>
        public static void CopyToAppDataDictations(string sourceFilePath, bool overwrite = true)
        {
            if (File.Exists(sourceFilePath))
            {
                File.Copy(sourceFilePath, Path.Combine(AppDataDictationsDirectory, Path.GetFileName(sourceFilePath)), overwrite);
            }
        }

        public static void MoveToAppData(string sourceFilePath, string destFileName, bool overwrite = true)
        {
            if (File.Exists(sourceFilePath))
            {
                File.Move(sourceFilePath, Path.Combine(FileSystem.AppDataDirectory, destFileName), overwrite);
            }
        }

        public static void MoveToAppDataDictations(string sourceFilePath, bool overwrite = true)
        {
            if (File.Exists(sourceFilePath))
            {
                File.Move(sourceFilePath, Path.Combine(AppDataDictationsDirectory, Path.GetFileName(sourceFilePath)), overwrite);
            }
        }

        /// <summary>
        /// DeleteFile prefixes the cache directory, but this argument is already rooted in app
        /// data, so Path.Combine drops the cache prefix and the file is looked up under app data.
        /// </summary>
        public static void DeleteFileFromAppData(string directoryName, string fileName)
        {
            DeleteFile(Path.Combine(FileSystem.AppDataDirectory, directoryName), fileName);
        }

        /// <summary>
        /// With null or empty directoryName the whole app data root is emptied, including
        /// Dictations, Sites and Settings. Files go first, then subfolders recursively, and the
        /// folder itself stays.
        /// </summary>
        public static void EmptyDirectoryFromAppData(string? directoryName = null)
        {
            string directoryPath = FileSystem.AppDataDirectory;
            if (!string.IsNullOrEmpty(directoryName)) 
            {
                directoryPath = Path.Combine(FileSystem.AppDataDirectory, directoryName);
            }

            if (Directory.Exists(directoryPath))
            {
                foreach (string file in Directory.GetFiles(directoryPath))
                {
                    File.Delete(file);
                }
                foreach (string dir in Directory.GetDirectories(directoryPath))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>
        /// Builds the path only; the file need not exist.
        /// </summary>
        public static string GetFilePathFromCacheAudioService(string fileName)
        {
            return Path.Combine(CacheAudioServiceDirectory, fileName);
        }

        /// <summary>
        /// Targets the cache root, not one of its subfolders.
        /// </summary>
        public static void CopyToCache(string sourceFilePath, string destFileName, bool overwrite = true)
        {
            if (File.Exists(sourceFilePath))
            {
                File.Copy(sourceFilePath, Path.Combine(FileSystem.CacheDirectory, destFileName), overwrite);
            }
        }

        public static void CopyToCacheAudioService(string sourceFilePath, bool overwrite = true)
        {
            if (File.Exists(sourceFilePath))
            {
                File.Copy(sourceFilePath, Path.Combine(CacheAudioServiceDirectory, Path.GetFileName(sourceFilePath)), overwrite);
            }
        }

        public static void CopyToCacheOutBox(string sourceFilePath, bool overwrite = true)
        {
            if (File.Exists(sourceFilePath))
            {
                File.Copy(sourceFilePath, Path.Combine(CacheOutBoxDirectory, Path.GetFileName(sourceFilePath)), overwrite);
            }
        }

        public static void MoveToCache(string sourceFilePath, string destFileName, bool overwrite = true)
        {
            if (File.Exists(sourceFilePath))
            {
                File.Move(sourceFilePath, Path.Combine(FileSystem.CacheDirectory, destFileName), overwrite);
            }
        }

        public static void MoveToCacheAudioService(string sourceFilePath, bool overwrite = true)
        {
            if (File.Exists(sourceFilePath))
            {
                File.Move(sourceFilePath, Path.Combine(CacheAudioServiceDirectory, Path.GetFileName(sourceFilePath)), overwrite);
            }
        }

        public static void MoveToCacheOutBox(string sourceFilePath, bool overwrite = true)
        {
            if (File.Exists(sourceFilePath))
            {
                File.Move(sourceFilePath, Path.Combine(CacheOutBoxDirectory, Path.GetFileName(sourceFilePath)), overwrite); 
            }
        }

        /// <summary>
        /// directoryName is combined under the cache directory; DeleteFile combines it with the
        /// cache directory again, with no effect since the result is already rooted.
        /// </summary>
        public static void DeleteFileFromCache(string directoryName, string fileName)
        {
            DeleteFile(Path.Combine(FileSystem.CacheDirectory, directoryName), fileName);
        }

        /// <summary>
        /// A null or empty directoryName empties the whole cache root, AudioService and OutBox
        /// included; a rooted directoryName is used as is.
        /// </summary>
        public static void EmptyDirectoryFromCache(string? directoryName = null)
        {
            string directoryPath = FileSystem.CacheDirectory;
            if (!string.IsNullOrEmpty(directoryName)) 
            {
                directoryPath = Path.Combine(FileSystem.CacheDirectory, directoryName);
            }

            if (Directory.Exists(directoryPath))
            {
                foreach (string file in Directory.GetFiles(directoryPath))
                {
                    File.Delete(file);
                }
                foreach (string dir in Directory.GetDirectories(directoryPath))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        public static void EmptyCacheAudioService()
        {
            EmptyDirectoryFromCache(CacheAudioServiceDirectory);
        }

        public static void EmptyCacheOutbox()
        {
            EmptyDirectoryFromCache(CacheOutBoxDirectory);
        }

        /// <summary>
        /// searchText is a Directory.GetFiles search pattern such as *.wav. The count is followed
        /// directly by the first path with no separator, then one path per line.
        /// </summary>
        public static string GetFileList(string directoryPath, string? searchText = null)
        {
            if (!Directory.Exists(directoryPath))
                return "Le dossier n'existe pas : " + directoryPath;

            string[] fichiers;

            if (searchText != null)
            {
                fichiers = Directory.GetFiles(directoryPath, searchText);
            } 
            else {
                fichiers = Directory.GetFiles(directoryPath);
            }

            string result = "Nombre de fichiers : " + fichiers.Count().ToString() + string.Join("\n", fichiers);

            return result;
        }

        // Fonction pour récupérer récursivement les fichiers et sous-dossiers
        public static string GetFileTree(string path, int indentLevel)
        {
            // Subfolders are listed before files, each level indented three more spaces; an empty
            // subfolder adds an empty line because its own call returns an empty string.
            if (!Directory.Exists(path))
                return "Le dossier n'existe pas : " + path;

            string indent = new string(' ', indentLevel * 3); // Espaces pour indentation
            var result = new List<string>();

            // Ajouter les sous-dossiers récursivement
            foreach (string dir in Directory.GetDirectories(path))
            {
                result.Add(indent + "📁 " + Path.GetFileName(dir));
                result.Add(GetFileTree(dir, indentLevel + 1)); // Appel récursif
            }

            // Ajouter les fichiers du dossier actuel
            foreach (string file in Directory.GetFiles(path))
            {
                result.Add(indent + "📄 " + Path.GetFileName(file));
            }

            return string.Join("\n", result);
        }

        /// <summary>
        /// A relative directoryPath is resolved under the cache directory and a rooted one is used
        /// as is; a missing file is ignored.
        /// </summary>
        public static void DeleteFile(string directoryPath, string fileName)
        {
            string filePath = Path.Combine(FileSystem.CacheDirectory, directoryPath, fileName);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Takes a full path with no prefix, removes every file and subfolder, and keeps the folder
        /// itself.
        /// </summary>
        public static void EmptyDirectory(string directoryPath)
        {
            if (Directory.Exists(directoryPath))
            {
                foreach (string file in Directory.GetFiles(directoryPath))
                {
                    File.Delete(file);
                }
                foreach (string dir in Directory.GetDirectories(directoryPath))
                {
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
