/*
 * Keeps the user's list of active media downloads, adds new ones from URL prompts and persists the
 * list across application deactivation. A prompted URL goes through a completed handler into
 * AddActiveDownload, which resolves a provider, rejects duplicates, may ask for age confirmation,
 * then creates the download. Two pieces of shared state must stay in step: Downloads holds the
 * view models and _currentDownloads maps each view model Id to its resolved URL for duplicate
 * checks. SaveState writes both to JSON after copying the previous file to a backup, and
 * RestoreState reads them back with fallbacks. RestoreState also hooks removals so a removed item
 * frees its URL and wakes queued downloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

using System.Linq;

using Microsoft.Phone.BackgroundTransfer;
using MediaDownloader.Application;
using MediaDownloader.Debug;
using MediaDownloader.Downloader;
using MediaDownloader.Downloader.Model;
using MediaDownloader.Downloader.Providers;
using MediaDownloader.Downloader.Types;
using MediaDownloader.Localization;
using MediaDownloader.UI.Controls;

using GalaSoft.MvvmLight.Command;
using Coding4Fun.Phone.Controls;
using Newtonsoft.Json;
using Serialization;
using GalaSoft.MvvmLight.Threading;
using System.Text.RegularExpressions;
using System.IO.IsolatedStorage;

namespace MediaDownloader.ViewModel
{
    /// <summary>
    /// Groups a downloads list and an id-to-URL map as public fields.
    /// </summary>
    public class ActivityViewModelSerializationObjects
    {
        public ObservableCollection<ActiveDownloadViewModel> Downloads;
        public SerializableDictionary<Guid, string> CurrentDownloads;
    }

    public class ActivityViewModel : MediaDownloaderViewModelBase, IPreservable
    {
        #region Constants
        /// <summary>
        /// Relative paths inside the application's isolated storage. SaveState copies the primary
        /// file onto the backup before overwriting it.
        /// </summary>
        private const string SerializedDownloadsPath = @"Data\Activity.json";
        private const string BackupDownloadsPath = @"Data\ActivityBackup.json";
        /// <summary>
        /// Threshold for AskForQueuing: once this many downloads are neither completed nor queued,
        /// it reports true.
        /// </summary>
        private const int MaxConcurrentDownloads = 3;
        #endregion

        #region Private Fields
        ObservableCollection<ActiveDownloadViewModel> _downloads;
        RelayCommand _addNewDownloadCommand;
        RelayCommand _addNewYouTubeAudioDownloadCommand;
        #endregion

        #region Public Properties
        public ObservableCollection<ActiveDownloadViewModel> Downloads
        {
            // Created lazily. RestoreState may later replace the backing field, so callers should
            // read this property again rather than hold an old instance.
            get { return _downloads ?? (_downloads = new ObservableCollection<ActiveDownloadViewModel>()); }
        }

        public RelayCommand AddNewDownloadCommand
        {
            get
            {
                // The command is enabled only while a network connection exists and the license
                // check passes. The constructor re-raises CanExecuteChanged on each network change
                // so bound buttons refresh.
                return _addNewDownloadCommand ??
                    (_addNewDownloadCommand =
                     new RelayCommand(OnAddNewDownload, () => ViewModelLocator.ApplicationStatic.IsNetworkConnectionEstablished && ViewModelLocator.ApplicationStatic.IsUnlockedAccordingToLicense()));
            }
        }

        public RelayCommand AddNewYouTubeAudioDownloadCommand
        {
            get
            {
                return _addNewYouTubeAudioDownloadCommand ??
                    (_addNewYouTubeAudioDownloadCommand =
                     new RelayCommand(OnAddNewYouTubeAudioDownload, () => ViewModelLocator.ApplicationStatic.IsNetworkConnectionEstablished && ViewModelLocator.ApplicationStatic.IsUnlockedAccordingToLicense()));
            }
        }

        private void OnAddNewDownload()
        {
            PromptForUrlInput(Strings.AddNewDownload, Strings.PasteURLHere, OnInputUrlPromptCompleted);
        }

        private void OnAddNewYouTubeAudioDownload()
        {
            PromptForUrlInput(Strings.YouTubeAudioDownload, Strings.PasteYouTubeLinkHere, OnInputYouTubeAudioUrlPromptCompleted);
        }
        #endregion

        #region Private Serialization Fields
        /// <summary>
        /// Used only when reading the legacy binary state file; its entries are copied into
        /// _currentDownloads.
        /// </summary>
        Dictionary<Guid, string> _oldCurrentDownloads = new Dictionary<Guid, string>();
        /// <summary>
        /// Maps each ActiveDownloadViewModel Id to the resolved URL it downloads. Duplicate
        /// detection scans its values, and removals from Downloads delete the matching key.
        /// </summary>
        SerializableDictionary<Guid, string> _currentDownloads = new SerializableDictionary<Guid, string>();
        #endregion

        #region Constructors
        public ActivityViewModel()
        {
            // In the designer, the constructor stops before subscribing to application events or
            // registering for state saving.
            if (IsInDesignMode)
            {
                return;
            }

            ViewModelLocator.ApplicationStatic.NetworkStateChanged +=
                (bool connected) =>
                {
                    // Update button state after connection changed.
                    AddNewDownloadCommand.RaiseCanExecuteChanged();
                    AddNewYouTubeAudioDownloadCommand.RaiseCanExecuteChanged();
                };

            // Registers this instance with the application state manager as an IPreservable, whose
            // SaveState and RestoreState members below do the persistence.
            AddToStateManager();
        }
        #endregion

        #region Adding Downloads
        /// <summary>
        /// Entry point for a raw URL. Provider lookup and validation happen here; actual creation
        /// is in the private overload so the age prompt can defer it.
        /// </summary>
        internal void AddActiveDownload(string url, MediaInfo mediaInfo = null)
        {
            Log.Trace("CALL ActivityViewModel.AddActiveDownload(string, MediaInfo)");

            DownloadProvider downloadProvider;

            try
            {
                string realUrl;
                // The lookup also returns a rewritten URL. The duplicate check and the stored map
                // value both use this form, so two inputs that resolve to the same URL count as
                // the same download.
                downloadProvider = DownloadManager.GetProviderForUrl(url, out realUrl);
                url = realUrl;

                // ContainsValue scans every entry, so the check is linear in the number of tracked
                // downloads.
                if (_currentDownloads.ContainsValue(url))
                {
                    var toastPrompt = new ToastPrompt
                    {
                        Message = Strings.AlreadyDownloading,
                        TextWrapping = System.Windows.TextWrapping.Wrap,
                        MillisecondsUntilHidden = 2500
                    };
                    toastPrompt.Show();
                    return;
                }
            }
            catch (MediaDownloaderException e)
            {
                Log.Trace("ActivityViewModel.AddActiveDownload(string, MediaInfo) => " + e.Message);

                // The exception is told apart only by exact message text. A
                // MediaDownloaderException with any other message is logged and the request is
                // dropped silently.
                if (e.Message == "Desktop URL doesn’t supported")
                {
                    XNAMessageBox.ShowAsync(
                        ViewModelLocator.ApplicationStatic.ApplicationName,
                        Strings.DesktopURLNotSupported,
                        new List<string> { Strings.Ok },
                        default(int),
                        XNAMessageBoxIcon.Question);
                }
                else if (e.Message == "No provider for given url")
                {
                    XNAMessageBox.ShowAsync(
                        ViewModelLocator.ApplicationStatic.ApplicationName,
                        Strings.NoProviderForGivenUrl,
                        new List<string> { Strings.Ok },
                        default(int),
                        XNAMessageBoxIcon.Alert);
                }
                return;
            }
            catch (Exception e)
            {
                // Any other failure during provider lookup is logged only; the user sees no
                // message.
                Log.Trace("ActivityViewModel.AddActiveDownload(string, MediaInfo) => " + e.Message);

                return;
            }

            // Adult providers need a one-time age confirmation. Once IsAgeVerified is set, later
            // adult URLs skip the prompt.
            if (downloadProvider.IsAdult && !ViewModelLocator.ApplicationStatic.IsAgeVerified)
            {
                XNAMessageBox.ShowAsync(
                    Strings.AgeVerification,
                    Strings.AreYouOldEnough,
                    new List<string> { Strings.YesImOldEnough, Strings.NoImNotOldEnough },
                    1,
                    XNAMessageBoxIcon.Question,
                    (result, state) =>
                    {
                        // The add is run on the UI dispatcher because it changes Downloads and may
                        // show a message box.
                        DispatcherHelper.UIDispatcher.BeginInvoke(() =>
                        {
                            // Only an OK result adds the download and records the verification.
                            // Any other result drops the request, and the prompt will appear again
                            // next time.
                            if (result == System.Windows.MessageBoxResult.OK)
                            {
                                AddActiveDownload(url, downloadProvider, mediaInfo);
                                ViewModelLocator.ApplicationStatic.IsAgeVerified = true;
                            }
                        });
                    },
                    null);
            }
            else
            {
                AddActiveDownload(url, downloadProvider, mediaInfo);
            }
        }

        /// <summary>
        /// Shared final step for both entry points. The URL has already been resolved and checked
        /// for duplicates by the caller.
        /// </summary>
        private void AddActiveDownload(string url, DownloadProvider downloadProvider, MediaInfo mediaInfo = null)
        {
            var download = DownloadManager.AddDownload(url, downloadProvider, mediaInfo);

            // A null from DownloadManager means nothing was created, so nothing is recorded in
            // either collection.
            if (download == null)
            {
                return;
            }

            // The 2G notice appears at most once per flag lifetime, and only when background
            // downloading is enabled in settings.
            if (ViewModelLocator.ApplicationStatic.ConnectedTo2G &&
                !ViewModelLocator.ApplicationStatic.IsNotSupportedNetworkNoticeShown &&
                ViewModelLocator.SettingsStatic.DownloadInBackground)
            {
                // This message box blocks until dismissed, so the view model is added only after
                // the user acknowledges the notice.
                System.Windows.MessageBox.Show(Strings.NotSupportedNetworkWarning, Strings.ImportantNotice, MessageBoxButton.OK);
                ViewModelLocator.ApplicationStatic.IsNotSupportedNetworkNoticeShown = true;
            }

            // The view model is added to Downloads and its Id mapped to the URL in the same step,
            // keeping the two collections aligned for saving and for removal cleanup.
            var downloadViewModel = new ActiveDownloadViewModel(download);
            Downloads.Add(downloadViewModel);
            _currentDownloads.Add(downloadViewModel.Id, url);
        }

        /// <summary>
        /// Shows a text prompt prefilled with value and with a cancel button. The handler is
        /// attached before Show so no completion can be missed.
        /// </summary>
        private void PromptForUrlInput(string title, string value, EventHandler<PopUpEventArgs<string, PopUpResult>> onCompleted)
        {
            var inputPrompt = new InputPrompt()
            {
                Title = title,
                Value = value,
                IsCancelVisible = true,
            };

            inputPrompt.Completed += onCompleted;

            inputPrompt.Show();
        }

        /// <summary>
        /// YouTube audio path. It bypasses the general provider lookup and the age check and
        /// validates the URL with the provider's own patterns.
        /// </summary>
        internal void AddYouTubeAudioDownload(string url)
        {
            Log.Trace("CALL ActivityViewModel.AddYouTubeAudioDownload(string)");

            var provider = new YouTubeAudioDownloadProvider();

            bool isMobile = Regex.IsMatch(url, provider.MobileUrlPattern);
            bool isDesktop = Regex.IsMatch(url, provider.UrlPattern);

            // A URL matching neither pattern is rejected with a message.
            if (!isMobile && !isDesktop)
            {
                XNAMessageBox.ShowAsync(
                    ViewModelLocator.ApplicationStatic.ApplicationName,
                    Strings.UseCorrectYouTubeLink,
                    new string[] { Strings.Ok },
                    default(int),
                    XNAMessageBoxIcon.Alert);
                return;
            }

            // If both patterns match, the mobile branch wins and the URL is still converted.
            // Conversion happens before the duplicate check, so a mobile link and its desktop form
            // count as the same download.
            if (isMobile)
            {
                url = provider.TransformMobileUrlIntoDesktop(url);
            }

            if (_currentDownloads.ContainsValue(url))
            {
                var toastPrompt = new ToastPrompt
                {
                    Message = Strings.AlreadyDownloading,
                    TextWrapping = TextWrapping.Wrap,
                    MillisecondsUntilHidden = 2500
                };
                toastPrompt.Show();
                return;
            }

            AddActiveDownload(url, provider);
        }
        #endregion

        #region Public Instance Methods
        /// <summary>
        /// Counts downloads that are neither Completed nor Queued. Example: three active and one
        /// queued gives a count of 3, which reaches MaxConcurrentDownloads, so the result is true.
        /// </summary>
        public bool AskForQueuing()
        {
            Log.Trace("CALL ActivityViewModel.AskForQueuing()");
            return Downloads.Count(download => download.State != DownloadState.Completed &&
                download.State != DownloadState.Queued) >= MaxConcurrentDownloads;
        }
        #endregion

        #region Implementation Of IPreservable
        public bool NeedToSerialize
        {
            // Always true; the setter ignores any assigned value.
            get { return true; }
            set { }
        }

        public RestoreType RestoreAppliesToAction
        {
            // Restoring applies to the Activated case.
            get { return RestoreType.Activated; }
        }

        public void AddToStateManager()
        {
            ApplicationStateManager.Instance.AddObject(this);
        }

        public void RemoveFromStateManager()
        {
            ApplicationStateManager.Instance.RemoveObject(this);
        }

        /// <summary>
        /// Loads the JSON file if present, otherwise the legacy binary file. It then removes
        /// orphaned background transfers, hooks removal handling and refreshes each restored
        /// download.
        /// </summary>
        public void RestoreState()
        {
            Log.Trace("CALL ActivityViewModel.RestoreState()");

            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storage.FileExists(SerializedDownloadsPath))
                {
                    try
                    {
                        // On any failure reading the primary file, the backup written by SaveState
                        // is tried. Errors from the backup are swallowed, and the primary file is
                        // deleted in the finally block either way.
                        RestoreStateInternal(storage, SerializedDownloadsPath);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            try
                            {
                                RestoreStateInternal(storage, BackupDownloadsPath);
                            }
                            catch { } // Don't handle additional exceptions.
                        }
                        finally
                        {
                            storage.DeleteFile(SerializedDownloadsPath);
                        }
                    }
                }
                else if (storage.FileExists(@"Data\Activity.data")) // Backward compatibility.
                {
                    // Legacy format: a SilverlightSerializer object array with the downloads list
                    // at index 0 and the id-to-URL dictionary at index 1.
                    using (var stream = storage.OpenFile(@"Data\Activity.data", FileMode.Open))
                    {
                        var savedObjects = SilverlightSerializer.Deserialize<object[]>(stream);
                        _downloads = savedObjects[0] as ObservableCollection<ActiveDownloadViewModel>;
                        _oldCurrentDownloads = savedObjects[1] as Dictionary<Guid, string>;
                    }
                    // Copies the legacy entries into the serializable map so the next SaveState
                    // writes them in the JSON format.
                    foreach(var keyValue in _oldCurrentDownloads)
                    {
                        _currentDownloads.Add(keyValue.Key, keyValue.Value);
                    }
                }
            }

            // Cleanup background request.
            var requests = new List<BackgroundTransferRequest>(BackgroundTransferService.Requests);
            // Works on a snapshot of the service's requests so removing entries does not change
            // the sequence being iterated. A request is removed when no download's task Id matches
            // it, and with an empty Downloads list every request is removed.
            foreach (var request in requests)
            {
                if (Downloads.All(download => download.MediaDownloadTask.Id != request.RequestId))
                {
                    BackgroundTransferService.Remove(request);
                }
            }

            // Attached after any restore has replaced the backing collection, so the handler is
            // bound to the instance that is kept.
            Downloads.CollectionChanged += OnDownloadsCollectionChanged;

            // Iterates a copy so the collection may change during UpdateAfterDeserialization
            // without breaking the loop.
            foreach (var download in Downloads.ToArray())
            {
                download.UpdateAfterDeserialization();
            }
        }
        
        /// <summary>
        /// Streams the file written by SaveState. Both collections are replaced, not merged.
        /// Top-level property names other than the two handled are passed over token by token.
        /// </summary>
        private void RestoreStateInternal(IsolatedStorageFile storage, string path)
        {
            using (var stream = storage.OpenFile(path, FileMode.Open))
            {
                using (var streamReader = new StreamReader(stream))
                {
                    _downloads = new ObservableCollection<ActiveDownloadViewModel>();
                    _currentDownloads = new SerializableDictionary<Guid, string>();
                    using (var reader = new Newtonsoft.Json.JsonTextReader(streamReader))
                    {
                        while (reader.Read())
                        {
                            if (reader.TokenType == JsonToken.PropertyName)
                            {
                                switch ((string)reader.Value)
                                {
                                    case "ActiveDownloads":
                                        {
                                            // Inside ActiveDownloads, each object must contain a
                                            // "$type" property naming the concrete type. It is
                                            // created through its parameterless constructor and
                                            // reads its own remaining data through ReadJson.
                                            while (reader.Read())
                                            {
                                                // The loop stops at the first EndArray it sees, so
                                                // ReadJson must consume any arrays inside its own
                                                // object.
                                                if (reader.TokenType == JsonToken.EndArray)
                                                {
                                                    break;
                                                }

                                                if (reader.TokenType == JsonToken.PropertyName)
                                                {
                                                    switch ((string)reader.Value)
                                                    {
                                                        case "$type":
                                                            {
                                                                var typeString = reader.ReadAsString();
                                                                // Type.GetType expects a name it can resolve from
                                                                // the string stored by WriteJson.
                                                                var type = Type.GetType(typeString);
                                                                var download = (ActiveDownloadViewModel)Activator.CreateInstance(type);
                                                                download.ReadJson(reader);
                                                                _downloads.Add(download);
                                                            }
                                                            break;

                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case "CurrentDownloads":
                                        {
                                            while (reader.Read())
                                            {
                                                if (reader.TokenType == JsonToken.EndArray)
                                                {
                                                    break;
                                                }

                                                // Each map entry is a single-property object like
                                                // {"<id>": "<url>"}. Read moves to the property
                                                // name, which Guid.Parse turns into the key, and
                                                // ReadAsString reads the URL value.
                                                if (reader.TokenType == JsonToken.StartObject)
                                                {
                                                    reader.Read();
                                                    _currentDownloads.Add(Guid.Parse((string)reader.Value), reader.ReadAsString());
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the layout RestoreStateInternal expects: an object holding an ActiveDownloads
        /// array and a CurrentDownloads array.
        /// </summary>
        public void SaveState()
        {
            Log.Trace("CALL ActivityViewModel.SaveState()");

            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!storage.DirectoryExists(@"Data"))
                    storage.CreateDirectory(@"Data");

                if (storage.FileExists(SerializedDownloadsPath))
                {
                    // The previous snapshot is copied aside before FileMode.Create truncates the
                    // primary file, so an interrupted write still leaves the backup for
                    // RestoreState.
                    storage.CopyFile(SerializedDownloadsPath, BackupDownloadsPath, true);
                }

                using (var stream = storage.OpenFile(SerializedDownloadsPath, FileMode.Create))
                {
                    using (var streamWriter = new StreamWriter(stream))
                    {
                        using (var writer = new JsonTextWriter(streamWriter))
                        {
                            writer.WriteStartObject();

                            writer.WritePropertyName("ActiveDownloads");
                            writer.WriteStartArray();
                            foreach (var download in Downloads)
                            {
                                // Each download writes its own object. RestoreStateInternal reads
                                // back only objects that contain a "$type" property.
                                download.WriteJson(writer);
                            }
                            writer.WriteEndArray();

                            writer.WritePropertyName("CurrentDownloads");
                            writer.WriteStartArray();
                            // Each pair is written as its own one-property object with the Guid's
                            // string form as the name, which is what Guid.Parse reads on restore.
                            foreach (var keyValue in _currentDownloads)
                            {
                                writer.WriteStartObject();
                                writer.WritePropertyName(keyValue.Key.ToString());
                                writer.WriteValue(keyValue.Value);
                                writer.WriteEndObject();
                            }
                            writer.WriteEndArray();

                            writer.WriteEndObject();
                        }
                    }
                }
            }
        }
        #endregion

        #region Common Event Handlers
        /// <summary>
        /// Only the entered text is checked, not the PopUpResult value. Null or empty text adds
        /// nothing.
        /// </summary>
        private void OnInputUrlPromptCompleted(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            if(!string.IsNullOrEmpty(e.Result))
            {
                AddActiveDownload(e.Result);
            }
        }

        private void OnInputYouTubeAudioUrlPromptCompleted(object sender, PopUpEventArgs<string, PopUpResult> e)
        {
            var url = e.Result;

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            AddYouTubeAudioDownload(url);
        }

        /// <summary>
        /// Handles only Remove actions and reads just the first removed item, so one id is cleared
        /// from the map per event. That frees the URL for adding again, and every queued download
        /// is then notified that a slot may be free.
        /// </summary>
        private void OnDownloadsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Trigger downloading for items in queue after some items removing
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                _currentDownloads.Remove(((ActiveDownloadViewModel)e.OldItems[0]).Id);
                foreach (var download in Downloads.Where(d => d.State == DownloadState.Queued))
                {
                    download.TriggerDownloadingSinceQueueReleased();
                }
            }
        }
        #endregion
    }
}
