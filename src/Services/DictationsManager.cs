/*
 * Keeps the app's dictations in one in-memory list and mirrors it into two observable collections,
 * drafts (Draft, ToSend, Sending) and sent (Sent), that the UI binds to. Loading, adding, copying,
 * updating and removing go through DictationStorageHelper to persist each change, then rebuild the
 * collections and raise DictationsUpdated. Each dictation's PropertyChanged is hooked while it is
 * in the list, so any SendState change also triggers a rebuild. Sending packages the audio files
 * and an XML descriptor into a protected zip and posts it through an Exchange service. Optional
 * background loops retry pending sends and purge old sent dictations at fixed intervals.
 */
using AlreBex.Services.Data;
using AlreBex.Objects;
using AlreBex.Helpers;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Linq;
using System.Text;

namespace AlreBex.Services
{
    public static class DictationsManager
    {
        #region Variables

        /// <summary>
        /// Master list of every known dictation; the draft and sent collections below are only
        /// filtered, sorted views rebuilt from it by RefreshCollections.
        /// </summary>
        private static List<Dictation> dictations = new List<Dictation>();

        /// <summary>
        /// Bound views for the UI; they are only changed on the main thread, inside
        /// UpdateFilteredCollection.
        /// </summary>
        private static ObservableCollection<Dictation> draftDictations = new ObservableCollection<Dictation>();
        private static ObservableCollection<Dictation> sentDictations = new ObservableCollection<Dictation>();
        private static bool isSelectionMode = false;
        private static bool isInPurge = false;
        /// <summary>
        /// Set for the duration of TrySendDictationAsync's network attempt; the auto-send loop
        /// reads it to hold off while a send is in progress.
        /// </summary>
        private static bool isSending = false;

        private static CancellationTokenSource? _autoSendCts;
        private static CancellationTokenSource? _autoPurgeCts;
        /// <summary>
        /// Lets RefreshCollections wait while another refresh is in progress instead of running two
        /// rebuilds at once.
        /// </summary>
        private static bool collectionsRefreshing = false;

        #endregion

        #region Events
        public static event Action? DictationsUpdated;
        public static event Action? DictationsLoaded;
        #endregion

        #region Properties
        public static bool IsSelectionMode
        {
            get => isSelectionMode;
            // Each dictation is told about the new mode so that items bound to it can update their
            // selection display.
            set
            {
                isSelectionMode = value;

                foreach (Dictation d in GetDictations())
                {
                    d.NotifySelectionModeChanged();
                }
            }
        }
        public static bool IsInPurge
        {
            get => isInPurge;
        }
        #endregion

        #region Get operations
        /// <summary>
        /// Returns a new list each call, newest first, so callers can iterate it while the master
        /// list changes.
        /// </summary>
        public static List<Dictation> GetDictations() => dictations.OrderByDescending(x => x.CreatedUTC).ToList();

        public static ObservableCollection<Dictation> GetDraftDictationCollection() => draftDictations;
        public static ObservableCollection<Dictation> GetSentDictationCollection() => sentDictations;

        /// <summary>
        /// Oldest first, so pending dictations are sent in the order they were created.
        /// </summary>
        public static List<Dictation> GetToSendDictationList() => dictations.OrderBy(x => x.CreatedUTC).Where(d => d.SendState == Dictation.SendStates.ToSend).ToList();
        public static List<Dictation> GetSendingDictationList() => dictations.OrderBy(x => x.CreatedUTC).Where(d => d.SendState == Dictation.SendStates.Sending).ToList();
        #endregion

        #region Data Operations
        /// <summary>
        /// Charge les dictées depuis le stockage et recharge les collections audio
        /// </summary>
        public static void LoadDictations()
        {
            LoadDictationsAsync().GetAwaiter().GetResult();
        }

        public static async Task LoadDictationsAsync()
        {
            try
            {
                // Storage errors, here or in the steps below, fall into the catch, which leaves an
                // empty list and does not raise DictationsLoaded.
                dictations = await GetDictationsFromDevice();
                // Handlers are attached before the state reset below so that any SendState change
                // notification from it goes through Dictation_PropertyChanged.
                foreach (Dictation d in dictations)
                {
                    d.PropertyChanged += Dictation_PropertyChanged;
                }

                foreach (Dictation d in dictations)
                {
                    // A dictation still marked Sending at load time had its send interrupted; it
                    // goes back to ToSend so the auto-send loop picks it up again.
                    if (d.SendState == Dictation.SendStates.Sending)
                    {
                        d.SendState = Dictation.SendStates.ToSend;
                        await UpdateDictationAsync(d, true);
                    }
                }

                await RefreshCollections();
                DictationsLoaded?.Invoke();
            }
            catch (Exception)
            {
                dictations = new List<Dictation>();
            }
        }
        #endregion

        #region Dictation Operations
        /// <summary>
        /// Ajoute une dictée à partir de l'appli, la sauvegarde sur device et invoque DictationsUpdated.
        /// </summary>
        public static void AddDictation(Dictation dictation)
        {
            AddDictationAsync(dictation).GetAwaiter().GetResult();
        }

        public static async Task AddDictationAsync(Dictation dictation)
        {
            // Added to the list first so that the refresh below already includes it in the draft
            // or sent view.
            dictations.Add(dictation);

            dictation.PropertyChanged += Dictation_PropertyChanged;

            await DictationStorageHelper.SaveDictationAsync(dictation);

            await RefreshCollections();

            DictationsUpdated?.Invoke();
        }

        /// <summary>
        /// Met à jour une dictée dans la collection et la sauvegarde sur device, invoque éventuellement DictationsUpdated.
        /// </summary>
        public static void UpdateDictation(Dictation dictation, bool invokeUpdated = false)
        {
            // This wrapper defaults invokeUpdated to false while the async version defaults it to
            // true, so the two overloads behave differently when the flag is omitted.
            UpdateDictationAsync(dictation, invokeUpdated).GetAwaiter().GetResult();
        }

        public static async Task UpdateDictationAsync(Dictation dictation, bool invokeUpdated = true)
        {
            // Matched by UId, not by reference, so a different instance with the same UId replaces
            // the stored one. An unknown UId saves nothing and raises no event. No collection
            // refresh happens here; that depends on a SendState change notification.
            int index = dictations.FindIndex(d => d.UId == dictation.UId);

            if (index >= 0)
            {
                dictations[index] = dictation;
                await DictationStorageHelper.SaveDictationAsync(dictation);

                if (invokeUpdated)
                {
                    DictationsUpdated?.Invoke();
                }
            }
        }

        /// <summary>
        /// Copie une dictée, ajoute la copie aux dictées existantes, sauvegarde la copie sur device et renvoie la copie de la dictée.
        /// </summary>
        public static Dictation CopyDictation(Dictation dictation)
        {
            return CopyDictationAsync(dictation).GetAwaiter().GetResult();
        }

        public static async Task<Dictation> CopyDictationAsync(Dictation dictation)
        {
            // The copy gets a fresh UId and creation time, starts as a Draft and takes the current
            // site's defaults. For example, a title "Consult" becomes "Consult - Copie".
            Dictation newDictation = dictation.Clone();

            newDictation.UId = Guid.NewGuid();
            newDictation.CreatedUTC = DateTime.Now;
            // Looks the site up again by Id so the copy picks up current site settings, keeping
            // the original site object if none matches.
            newDictation.Site = SitesManager.GetSites().FirstOrDefault(x => x.Id == dictation.Site?.Id) ?? dictation.Site;
            // Each site default replaces the cloned value only when that default is not null.
            newDictation.Author = newDictation.Site?.DefaultAuthor ?? newDictation.Author;
            newDictation.Recipient = newDictation.Site?.DefaultRecipient ?? newDictation.Recipient;
            newDictation.DictationType = newDictation.Site?.DefaultDictationType ?? newDictation.DictationType;
            newDictation.Topic = newDictation.Site?.DefaultTopic ?? newDictation.Topic;
            newDictation.WorkType = newDictation.Site?.DefaultWorkType ?? newDictation.WorkType;
            newDictation.SendState = Dictation.SendStates.Draft;

            newDictation.JobTitle = dictation.JobTitle + " - Copie";

            try
            {
                // Copies the original audio under the new UId. A failure is only logged, so the
                // copy is still added even if it has no audio file.
                DictationStorageHelper.SaveDictationFile(DictationStorageHelper.GetDictationFilePath(dictation.UId), newDictation.UId);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("EXC CopyDictationAsync : Erreur à la copie du fichier dictée : " + ex.Message);
            }

            try
            {
                DictationStorageHelper.SaveInstructionFile(DictationStorageHelper.GetInstructionFilePath(dictation.UId), newDictation.UId);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("EXC CopyDictationAsync : Erreur à la copie du fichier d'instruction : " + ex.Message);
            }

            await AddDictationAsync(newDictation);

            return newDictation;
        }

        /// <summary>
        /// Supprime une dictée de la liste, du device et invoque DictationsUpdated.
        /// </summary>
        public static void RemoveDictation(Dictation dictation)
        {
            RemoveDictationAsync(dictation).GetAwaiter().GetResult();
        }

        public static async Task RemoveDictationAsync(Dictation dictation)
        {
            // Storage is deleted first; if that throws, the dictation stays in the list and stays
            // subscribed, and the exception reaches the caller.
            DictationStorageHelper.DeleteDictation(dictation.UId);
            dictation.PropertyChanged -= Dictation_PropertyChanged;
            dictations.Remove(dictation);

            await RefreshCollections();

            DictationsUpdated?.Invoke();
        }

        /// <summary>
        /// Supprime une liste de dictées de la liste, du device et invoque DictationsUpdated.
        /// </summary>
        public static void RemoveDictations(List<Dictation> dictationList)
        {
            RemoveDictationsAsync(dictationList).GetAwaiter().GetResult();
        }

        public static async Task RemoveDictationsAsync(List<Dictation> dictationList)
        {
            // Iterates a copy, so the caller's list may be the same list being modified. A failure
            // on one dictation is logged, that dictation stays in the master list, and the loop
            // goes on with the rest.
            foreach (Dictation dictation in dictationList.ToList())
            {
                try
                {
                    DictationStorageHelper.DeleteDictation(dictation.UId);
                    dictation.PropertyChanged -= Dictation_PropertyChanged;
                    dictations.Remove(dictation);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("EXC RemoveDictations : Erreur à la suppression de la dictée " + dictation.UId.ToString() + " : " + ex.Message);
                }
            }

            await RefreshCollections();

            DictationsUpdated?.Invoke();
        }

        /// <summary>
        /// Supprime toutes les dictées existantes de la liste, du device et invoque DictationsUpdated.
        /// </summary>
        public static void RemoveAllDictations()
        {
            RemoveAllDictationsAsync().GetAwaiter().GetResult();
        }

        public static async Task RemoveAllDictationsAsync()
        {
            // Handlers are removed one by one before Clear, so cleared dictations no longer
            // trigger refreshes.
            foreach (Dictation dictation in dictations)
            {
                DictationStorageHelper.DeleteDictation(dictation.UId);
                dictation.PropertyChanged -= Dictation_PropertyChanged;
            }

            dictations.Clear();

            await RefreshCollections();

            DictationsUpdated?.Invoke();
        }
        #endregion

        #region Tools
        /// <summary>
        /// Null selects every dictation; otherwise only those whose SendState equals the given
        /// state are selected. Nothing is unselected here.
        /// </summary>
        public static void SelectAllDictations(Dictation.SendStates? state)
        {
            if (state is null)
            {
                foreach (Dictation d in dictations)
                {
                    d.IsSelected = true;
                }
            }
            else
            {
                foreach (Dictation d in dictations.Where(d => d.SendState == state))
                {
                    d.IsSelected = true;
                }
            }
        }

        public static void UnSelectAllDictations()
        {
            foreach (Dictation d in dictations)
            {
                d.IsSelected = false;
            }
        }

        public static Task UnSelectAllDictationsAsync()
        {
            // Same as UnSelectAllDictations, but it runs the loop on a thread-pool thread.
            return Task.Run(() =>
            {
                foreach (Dictation d in dictations)
                {
                    d.IsSelected = false;
                }
            });
        }
        #endregion

        #region Sendings Operations
        /// <summary>
        /// Génère le fichier XML d'identification de la dictée.
        /// </summary>
        /// <param name="dictation">Dictée à envoyer</param>
        /// <param name="outputDirectory">Dossier où sera stocké le fichier XML</param>
        public static void GenerateDictationXml(Dictation dictation, string outputDirectory)
        {
            string dictationFileName = dictation.UId.ToString();
            string xmlFilePath = Path.Combine(outputDirectory, dictationFileName + ".xml");
            // Stays empty when the dictation has no stored instruction file, so the XML then names
            // no instruction file.
            string instructionFileNameOnly = String.Empty;
            if (File.Exists(DictationStorageHelper.GetInstructionFilePath(dictation.UId)))
            {
                instructionFileNameOnly = dictationFileName + "-i.wav";
            }

            // Integer division by 1000 truncates: a duration of 90500 gives "90". The invariant
            // culture keeps the number free of locale separators.
            XElement root = new XElement("DictaPlus_5.0_ThirdPartyBatchModeImport",

                new XElement("AuthorShortName", dictation.Author?.LoginNameCleaned() ?? string.Empty),
                new XElement("Comment", string.Empty),
                new XElement("DictLengthInSec", (dictation.DictationDuration / 1000L).ToString(System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("DictateFileName", dictationFileName + ".wav"),
                new XElement("ExtIdentifier1", string.Empty),
                new XElement("ExtIdentifier2", string.Empty),
                new XElement("IdentValue", dictation.IdentValue),
                new XElement("InputChannel", "MobileDevice"),
                new XElement("InstrLengthInSec", (dictation.InstructionDuration / 1000L).ToString(System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("InstructionFileName", instructionFileNameOnly),
                new XElement("JobPriority", dictation.JobPriority == Site.JobPriorities.Haute ? "High" : "Normal"),
                new XElement("JobTitle", dictation.JobTitle),
                new XElement("RecognitionType", dictation.DictationType.ToString()),
                new XElement("TypistShortName", dictation.Recipient?.LoginName ?? string.Empty),
                new XElement("WorkTypeShortName", dictation.Topic ?? string.Empty)
            );

            // Creates the folder if needed, so this method can also be called outside the send
            // flow.
            Directory.CreateDirectory(outputDirectory);

            var settings = new System.Xml.XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false), // Important: pas de BOM
                Indent = true
            };

            using var writer = System.Xml.XmlWriter.Create(xmlFilePath, settings);
            root.Save(writer);
        }
        #endregion

        #region Send Operations

        public static async Task TrySendDictationAsync(Dictation dictation)
        {
            string dictationFileName = dictation.UId.ToString();
            string dictationFileNameOnly = dictationFileName + ".wav";
            string instructionFileNameOnly = dictationFileName + "-i.wav";

            // With no recorded audio there is nothing to send, so the dictation goes back to Draft
            // instead of staying ToSend and being retried on every pass.
            if (!File.Exists(DictationStorageHelper.GetDictationFilePath(dictation.UId)))
            {
                dictation.SendState = Dictation.SendStates.Draft;
                await UpdateDictationAsync(dictation, true);
                return;
            }

            if (dictation.Site == null)
            {
                dictation.SendState = Dictation.SendStates.Draft;
                await UpdateDictationAsync(dictation, true);
                return;
            }

            // Only set once both checks pass, so the early returns above never leave the flag set.
            isSending = true;

            try
            {
                System.Console.WriteLine("EXC TrySendDictationAsync : Préparation de l'envoi en cours");
                dictation.SendState = Dictation.SendStates.Sending;

                // Création d'un dossier temporaire par dictée pour isoler les fichiers
                string outboxDir = Path.Combine(DataController.CacheOutBoxDirectory, dictationFileName);
                // The folder is deleted only after a successful send; after a failure it stays,
                // which is why the copies below overwrite files and any earlier zip is deleted.
                Directory.CreateDirectory(outboxDir);

                File.Copy(DictationStorageHelper.GetDictationFilePath(dictation.UId), Path.Combine(outboxDir, dictationFileNameOnly), true);
                var dictationFilePath = Path.Combine(outboxDir, dictationFileNameOnly);

                if (File.Exists(DictationStorageHelper.GetInstructionFilePath(dictation.UId)))
                {
                    File.Copy(DictationStorageHelper.GetInstructionFilePath(dictation.UId), Path.Combine(outboxDir, instructionFileNameOnly), true);
                }
                var instructionFilePath = Path.Combine(outboxDir, instructionFileNameOnly);

                GenerateDictationXml(dictation, outboxDir);
                string xmlPath = Path.Combine(outboxDir, dictationFileName + ".xml");

                string zipPath = Path.Combine(outboxDir, dictationFileName + ".zip");

                // Read before zipping because the XML text is sent separately, alongside the zip.
                string xmlContent = await File.ReadAllTextAsync(xmlPath);

                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }

                var files = new List<string> { dictationFilePath, instructionFilePath, xmlPath };
                // The zip holds the copied audio, the instruction path and the XML, protected with
                // the fixed password passed here.
                ZipHelper.CreateProtectedZip(zipPath, files, "ZIP_PASSWORD_PLACEHOLDER");

                System.Console.WriteLine("EXC TrySendDictationAsync : Connexion au service exchange");

                var api = new Exchange.ExchangeSOAPService();

                try
                {
                    if (dictation.Site == null)
                    {
                        System.Console.WriteLine("EXC TrySendDictationAsync : Site null");
                        throw new Exception("Aucun site n'est rattaché à cette dictée");
                    }

                    // A false result from InitMailBox is turned into an exception. It is logged
                    // here and rethrown, so the outer catch puts the dictation back to ToSend.
                    if (!await api.InitMailBox(dictation.Site.MSEURL ?? string.Empty, dictation.Site.MSEDomain ?? string.Empty, dictation.Site.MSEEmail ?? string.Empty, dictation.Site.MSELogin ?? string.Empty, dictation.Site.MSEPassword ?? string.Empty, true))
                    {
                        System.Console.WriteLine("EXC TrySendDictationAsync : Impossible de se connecter à EXC");
                        throw new Exception("Impossible de se connecter au service Exchange");
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("EXC TrySendDictationAsync : Erreur de connexion à EXC : " + ex.Message);
                    throw;
                }

                System.Console.WriteLine("EXC TrySendDictationAsync : Envoi de la dictée");
                await api.SendDictation(xmlContent, zipPath, dictation.Site?.MSEVSLogin ?? "");
                System.Console.WriteLine("EXC TrySendDictationAsync : Dictée envoyée au exchange");

                api.DeInitMailBox();

                // Mise à jour du statut
                dictation.SendState = Dictation.SendStates.Sent;
                // The purge compares this value against a cutoff computed from DateTime.Now.
                dictation.SentUTC = DateTime.Now;
                await UpdateDictationAsync(dictation, true);

                // Nettoyage : suppression du dossier temporaire
                Directory.Delete(outboxDir, true);
                System.Console.WriteLine("EXC TrySendDictationAsync : Nettoyage terminé");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("EXC TrySendDictationAsync : Erreur à l'envoi de la dictée : " + ex.Message);
                // L'envoi a échoué → remettre à ToSend pour pouvoir réessayer plus tard
                dictation.SendState = Dictation.SendStates.ToSend;
                await UpdateDictationAsync(dictation, true);
            }
            finally
            {
                isSending = false;
            }
        }
        /// <summary>
        /// Works on a snapshot taken once, oldest first, and sends one at a time; dictations that
        /// become ToSend during the pass wait for the next call.
        /// </summary>
        public static async Task TrySendAllPendingDictationsAsync()
        {
            List<Dictation> dictations = GetToSendDictationList();
            foreach (Dictation dictation in dictations)
            {
                await TrySendDictationAsync(dictation);
            }
        }

        public static void StartAutoSendLoop(TimeSpan interval)
        {
            // Cancels any loop started earlier by this method, so only the newest loop keeps
            // running.
            _autoSendCts?.Cancel();
            _autoSendCts = new CancellationTokenSource();
            var token = _autoSendCts.Token;

            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {

                    int waitFor = 0;
                    // Waits in one-second steps while a send is running, giving up after about a
                    // minute and sending anyway. A cancellation during this wait throws out of the
                    // lambda and ends the loop.
                    while (isSending)
                    {
                        await Task.Delay(1000, token);
                        waitFor++;

                        if (waitFor > 60)
                        {
                            break;
                        }
                    }

                    try
                    {
                        // Failures are logged so that one bad pass does not stop the loop.
                        await TrySendAllPendingDictationsAsync();
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("AutoSendLoop erreur : " + ex.Message);
                    }

                    try
                    {
                        // Cancellation during the pause throws TaskCanceledException, which ends
                        // the loop cleanly.
                        await Task.Delay(interval, token);
                    }
                    catch (TaskCanceledException)
                    {
                        break;
                    }
                }
            }, token);
        }

        public static void StopAutoSendLoop()
        {
            // Only the loop is cancelled; a batch already running in
            // TrySendAllPendingDictationsAsync takes no token and runs to completion.
            _autoSendCts?.Cancel();
            _autoSendCts = null;
        }
        #endregion

        #region Purge operations

        public static async Task PurgeAllSentDictations()
        {
            // Returns at once if a purge is already running, so overlapping calls from the loop
            // and elsewhere do nothing.
            if (isInPurge)
            {
                return;
            }

            isInPurge = true;

            try
            {
                // The delay is in days and defaults to 30; a non-numeric preference throws and is
                // logged by the catch. With 30, every sent dictation whose SentUTC is 30 or more
                // days before now is removed.
                int delay = Convert.ToInt32(Preferences.Get("PurgeDelay", "30")); // nettoyage au bout de combien de jours
                DateTime cutOff = DateTime.Now.AddDays(-1 * delay);
                // Reads from the UI-bound sent collection, so it sees the state as of the last
                // completed refresh, not the master list directly.
                var sentToPurge = GetSentDictationCollection().Where(x => x.SentUTC <= cutOff).ToList();

                // RemoveDictations blocks on its async version, so it runs on a thread-pool thread
                // to keep the caller's thread free.
                await Task.Run(() => RemoveDictations(sentToPurge));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("EXC PurgeAllSentDictations : Erreur à la purge des dictées envoyées : " + ex.Message);
            }
            finally
            {
                isInPurge = false;
            }
        }

        /// <summary>
        /// Works like StartAutoSendLoop: it cancels any earlier purge loop, purges, logs failures,
        /// then waits for the interval until cancelled.
        /// </summary>
        public static void StartAutoPurgeLoop(TimeSpan interval)
        {
            _autoPurgeCts?.Cancel();
            _autoPurgeCts = new CancellationTokenSource();
            var token = _autoPurgeCts.Token;

            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {

                    try
                    {
                        await PurgeAllSentDictations();
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("AutoPurgeLoop erreur : " + ex.Message);
                    }

                    try
                    {
                        await Task.Delay(interval, token);
                    }
                    catch (TaskCanceledException)
                    {
                        break;
                    }
                }
            }, token);
        }

        public static void StopAutoPurgeLoop()
        {
            _autoPurgeCts?.Cancel();
            _autoPurgeCts = null;
        }
        #endregion

        #region Methods
        private static async Task<List<Dictation>> GetDictationsFromDevice()
        {
            return await DictationStorageHelper.LoadAllDictationsAsync();
        }

        private static async Task SaveDictationsOnDevice()
        {
            foreach (Dictation d in dictations)
            {
                await DictationStorageHelper.SaveDictationAsync(d);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Only SendState changes move a dictation between the draft and sent views, so other
        /// properties do not trigger a rebuild.
        /// </summary>
        private static async void Dictation_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Dictation.SendState))
            {
                await RefreshCollections();
            }
        }
        #endregion

        #region Collections
        public static async Task RefreshCollections()
        {
            // Polls every 100 ms until any other refresh has cleared the flag.
            while (collectionsRefreshing)
            {
                await Task.Delay(100);
            }

            collectionsRefreshing = true;

            // Recreates a view only if it is null; otherwise the same instances are kept, so
            // existing UI bindings stay attached.
            if (sentDictations == null)
            {
                sentDictations = new ObservableCollection<Dictation>();
            }
            if (draftDictations == null)
            {
                draftDictations = new ObservableCollection<Dictation>();
            }

            UpdateFilteredCollection(sentDictations, d =>
                d.SendState == Dictation.SendStates.Sent);

            UpdateFilteredCollection(draftDictations, d =>
                (d.SendState == Dictation.SendStates.Draft || d.SendState == Dictation.SendStates.ToSend || d.SendState == Dictation.SendStates.Sending));

            // The flag only covers scheduling: UpdateFilteredCollection queues its work on the
            // main thread, so the actual collection edits may run after this point.
            collectionsRefreshing = false;
        }

        /// <summary>
        /// Version optimisée du tri pour éviter l'effet yoyo et les erreurs InvalidateLayout.
        /// </summary>
        private static void UpdateFilteredCollection(
            ObservableCollection<Dictation> collection,
            Func<Dictation, bool> filter)
        {
            // The whole diff runs on the main thread because bound collections must be changed on
            // the UI thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Liste actuelle de la collection
                List<Dictation> current = collection.ToList();

                // Liste cible triée
                List<Dictation> target = dictations
                    .Where(filter)
                    .OrderBy(d => (int)d.SendState)  // ← critère principal
                    .ThenByDescending(d => d.CreatedUTC) // ← critère secondaire
                    .ToList();

                // Edits the collection in place instead of rebuilding it. For example, with
                // current [A,B,C] and target [C,D,A], B is removed giving [A,C], C moves from 1 to
                // 0 giving [C,A], D is inserted at 1 giving [C,D,A], and A is already at index 2.
                try
                {
                    // 1. Supprimer les éléments absents
                    foreach (var d in current)
                    {
                        if (!target.Contains(d))
                        {
                            collection.Remove(d);
                        }
                    }

                    // 2. Ajouter / réordonner
                    for (int i = 0; i < target.Count; i++)
                    {
                        Dictation item = target[i];

                        if (!collection.Contains(item))
                        {
                            if (i >= collection.Count)
                            {
                                collection.Add(item);
                            }
                            else
                            {
                                collection.Insert(i, item);
                            }
                        }
                        else if (collection.IndexOf(item) != i)
                        {
                            collection.Move(collection.IndexOf(item), i);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only a layout error whose message names invalidateLayoutWithContext falls
                    // back to clearing and refilling in target order; any other error is only
                    // logged, which can leave the collection partly updated.
                    if (ex.Message.Contains("invalidateLayoutWithContext"))
                    {
                        try
                        {
                            collection.Clear();
                            foreach (var item in target)
                            {
                                collection.Add(item);
                            }
                            System.Console.WriteLine("EXC UpdateFilteredCollection : Erreur à la mise à jour de la collection filtrée : CLEAR utilisé : " + ex.Message);
                        }
                        catch (Exception ex2)
                        {
                            System.Console.WriteLine("EXC UpdateFilteredCollection : Erreur à la mise à jour de la collection filtrée malgré la méthode CLEAR : " + ex2.Message);
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("EXC UpdateFilteredCollection : Erreur à la mise à jour de la collection filtrée : " + ex.Message);
                    }
                }
            });
        }
        #endregion

    }
}
