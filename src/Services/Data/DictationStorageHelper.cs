using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using AlreBex.Objects;

namespace AlreBex.Services.Data
{
    /// <summary>
    /// Each dictation lives in its own folder named by its UId, holding dictation.json and the
    /// fixed-name audio files dictation.wav and instruction.wav.
    /// </summary>
    public static class DictationStorageHelper
    {
        // Dossier de base dans les documents de l'app
        private static readonly string BaseFolder = DataController.AppDataDictationsDirectory;

        // Sauvegarde un objet Dictation dans son dossier dédié
        public static async Task SaveDictationAsync(Dictation dictation)
        {
            // Errors are logged and swallowed, so callers cannot tell whether the save succeeded.
            try
            {
                string guid = dictation.UId.ToString();
                string folderPath = Path.Combine(BaseFolder, guid);
                Directory.CreateDirectory(folderPath);

                string jsonFilePath = Path.Combine(folderPath, "dictation.json");
                string json = JsonConvert.SerializeObject(dictation, Formatting.Indented);
                await File.WriteAllTextAsync(jsonFilePath, json, System.Text.Encoding.UTF8);
            }
            catch (Exception ex) 
            {
                Console.WriteLine("Erreur sauvegarde de l'objet dictation : " + ex.Message);
            }
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder exists, so this can be called repeatedly;
        /// the copy replaces any earlier audio.
        /// </summary>
        public static void SaveDictationFile(string sourceFile, Guid Id)
        {
            string guid = Id.ToString();
            string folderPath = Path.Combine(BaseFolder, guid);
            Directory.CreateDirectory(folderPath);

            // Sauvegarde du fichier audio avec un nom fixe "dictation.wav"
            File.Copy(
                sourceFile,
                GetDictationFilePath(Id), 
                overwrite: true);
        }

        public static void SaveInstructionFile(string sourceFile, Guid Id)
        {
            string guid = Id.ToString();
            string folderPath = Path.Combine(BaseFolder, guid);
            Directory.CreateDirectory(folderPath);

            // Sauvegarde du fichier audio avec un nom fixe "instruction.wav"
            File.Copy(
                sourceFile,
                GetInstructionFilePath(Id),
                overwrite: true);
        }

        // Supprime un dossier de dictation entier
        public static void DeleteDictation(Guid id)
        {
            // Removes the JSON and both audio files together, since they share one folder.
            string folderPath = GetDictationFolder(id);
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, recursive: true);
            }
        }

        // Charge toutes les dictations de tous les dossiers
        public static async Task<List<Dictation>> LoadAllDictationsAsync()
        {
            var dictations = new List<Dictation>();

            if (!Directory.Exists(BaseFolder))
                return dictations;

            // Only subfolders that contain dictation.json count; an unreadable or invalid file is
            // logged and skipped so the remaining dictations still load.
            foreach (var dir in Directory.GetDirectories(BaseFolder))
            {
                string jsonPath = Path.Combine(dir, "dictation.json");
                if (File.Exists(jsonPath))
                {
                    try
                    {
                        string json = await File.ReadAllTextAsync(jsonPath);
                        var dict = JsonConvert.DeserializeObject<Dictation>(json);
                        if (dict != null)
                            dictations.Add(dict);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine($"Erreur lecture dictation dans {dir} : {ex.Message}");
                    }
                }
            }
            return dictations;
        }

        // Retourne le dossier d’une dictation par Guid
        public static string GetDictationFolder(Guid id)
        {
            return Path.Combine(BaseFolder, id.ToString());
        }

        // Retourne le chemin du fichier audio dans le dossier spécifique
        public static string GetDictationFilePath(Guid id)
        {
            return Path.Combine(GetDictationFolder(id), "dictation.wav");
        }

        // Retourne le chemin du fichier audio dans le dossier spécifique
        public static string GetInstructionFilePath(Guid id)
        {
            return Path.Combine(GetDictationFolder(id), "instruction.wav");
        }

        // Retourne le chemin du fichier JSON dans le dossier spécifique
        public static string GetJsonFilePath(Guid id)
        {
            return Path.Combine(GetDictationFolder(id), "dictation.json");
        }
    }
}
