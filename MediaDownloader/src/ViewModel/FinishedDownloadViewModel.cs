/*
 * Presents one finished download to the views: display text and file facts come from a wrapped
 * FinishedDownload model, and commands play the item or delete it after confirmation. The class
 * persists that model in two ways: as a one-element object array through ISerializeObject, and as
 * JSON with a leading $type entry. Both restore only the wrapped model, so selection state is not
 * kept. Deleting removes the file from isolated storage, then asks the downloaded-items view
 * model, on the UI thread, to drop the item from its list.
 */
using System;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using MediaDownloader.Application;
using MediaDownloader.Downloader.Model;
using MediaDownloader.Downloader.Types;
using MediaDownloader.Localization;
using MediaDownloader.UI.Controls;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Tasks;
using Newtonsoft.Json;
using Serialization;

namespace MediaDownloader.ViewModel
{
    [Serializer(typeof(FinishedDownloadViewModel))]
    public class FinishedDownloadViewModel : MediaDownloaderViewModelBase, ISerializeObject, IJsonSerializable
    {
        #region Fields

        /// <summary>
        /// Source of every display property. It is null after the parameterless constructor until
        /// Deserialize or ReadJson assigns it.
        /// </summary>
        private MediaDownloader.Downloader.Model.FinishedDownload _finishedDownload;
        private bool _isDownloadSelected;
        private RelayCommand<FinishedDownloadViewModel> _deleteDownloadCommand;
        private RelayCommand<FinishedDownloadViewModel> _playCommand;

        #endregion

        #region Public properties

        public string MediaTitle
        {
            get
            {
                // The artist is prefixed only for audio with a non-empty artist. For example,
                // artist "A" and title "T" give "A - T"; otherwise the result is just "T".
                var audio = _finishedDownload.MediaInfo as AudioInfo;
                if (audio != null && !string.IsNullOrEmpty(audio.Artist))
                {
                    return audio.Artist + " - " + _finishedDownload.MediaInfo.Title;
                }
                return _finishedDownload.MediaInfo.Title;
            }
        }

        public Type ProviderType
        {
            get { return _finishedDownload.ProviderType; }
        }

        public long BytesDownloadTotal
        {
            get { return _finishedDownload.BytesDownloadTotal; }
        }

        public string IsolatedStorageFileLocation
        {
            get { return _finishedDownload.IsolatedStorageFileLocation; }
        }

        public string MediaFormat
        {
            get { return _finishedDownload.Link.MediaFormat; }
        }

        public string MediaQuality
        {
            get { return _finishedDownload.Link.MediaQuality; }
        }

        public bool IsVideo
        {
            get { return _finishedDownload.IsVideo; }
        }

        public bool IsAudio
        {
            get { return _finishedDownload.IsAudio; }
        }

        protected MediaDownloader.Downloader.Model.FinishedDownload FinishedDownload
        {
            get { return _finishedDownload; }
        }

        public bool IsDownloadSelected
        {
            get { return _isDownloadSelected; }
            set
            {
                // There is no equality check, so each assignment raises the notification.
                _isDownloadSelected = value;
                RaisePropertyChanged("IsDownloadSelected");
            }
        }

        #endregion

        #region Constructors & destructors

        public FinishedDownloadViewModel()
        {
        }

        public FinishedDownloadViewModel(MediaDownloader.Downloader.Model.ActiveDownload activeDownload)
        {
            // Builds the finished-download model from the given active download.
            _finishedDownload = new MediaDownloader.Downloader.Model.FinishedDownload(activeDownload);
        }

        #endregion

        #region Commands

        public RelayCommand<FinishedDownloadViewModel> DeleteDownloadCommand
        {
            get
            {
                return _deleteDownloadCommand ??
                       (_deleteDownloadCommand = new RelayCommand<FinishedDownloadViewModel>(OnDeleteDownload));
            }
        }

        public RelayCommand<FinishedDownloadViewModel> PlayCommand
        {
            get
            {
                // Plays the view model passed as the parameter, which need not be this one.
                // Because Play is virtual, a subclass override applies; a null parameter throws.
                return _playCommand ??
                       (_playCommand = new RelayCommand<FinishedDownloadViewModel>(fvm => fvm.Play()));
            }
        }

        #endregion

        #region Private command methods

        private void OnDeleteDownload(FinishedDownloadViewModel finishedDownloadViewModel)
        {
            string caption = MediaDownloader.Localization.Strings.ConfirmDeletion;
            // The message ends with the item's title and a question mark, so title "T" gives the
            // prompt text followed by "T?".
            string message = MediaDownloader.Localization.Strings.AreYouSureYouWantToDelete +
                             finishedDownloadViewModel.MediaTitle + "?";
            var buttons = new[]
                              {
                                  MediaDownloader.Localization.Strings.Delete,
                                  MediaDownloader.Localization.Strings.Cancel
                              };

            // The view model is passed as state so the completion handler can remove that exact
            // item from the list.
            XNAMessageBox.ShowAsync(caption, message, buttons, 1, XNAMessageBoxIcon.Warning,
                                    DeleteDownloadPromptCompleted, finishedDownloadViewModel);
        }

        #endregion

        #region Method overrides

        public override string ToString()
        {
            return MediaTitle;
        }

        #endregion

        #region ISerializeObject implementation

        public object[] Serialize(object target)
        {
            var fvm = (FinishedDownloadViewModel) target;
            // Only the wrapped model is stored, and it is taken from the target rather than from
            // this instance.
            return new object[] {fvm._finishedDownload};
        }

        public object Deserialize(object[] data)
        {
            // Expects exactly the one-element array produced by Serialize; any other shape fails
            // the cast or indexing. The view model is of this serializer's own type, so an audio
            // item comes back as an audio view model.
            var fvm = (FinishedDownloadViewModel) Activator.CreateInstance(GetType());
            fvm._finishedDownload = (MediaDownloader.Downloader.Model.FinishedDownload) data[0];
            return fvm;
        }

        #endregion

        #region IJsonSerializable implementation

        public void ReadJson(JsonTextReader jsonTextReader)
        {
            // Scans tokens until the end of this object. Properties other than FinishedDownload,
            // including the leading $type, are passed over.
            while (jsonTextReader.Read())
            {
                if (jsonTextReader.TokenType == JsonToken.EndObject)
                {
                    // escape after reading end of container content
                    break;
                }
                if (jsonTextReader.TokenType == JsonToken.PropertyName)
                {
                    switch ((string)jsonTextReader.Value)
                    {
                        case "FinishedDownload" :
                            // The two reads step over the nested object's start and its "$type"
                            // name, so ReadAsString returns the type name the nested model wrote
                            // first. Any other property order in the nested object would break
                            // this.
                            jsonTextReader.Read();
                            jsonTextReader.Read();
                            string fullTypename = jsonTextReader.ReadAsString();
                            // The concrete model type is looked up by name in that assembly and
                            // created with its parameterless constructor. An unknown name gives a
                            // null type, and creation then throws.
                            Assembly assembly = Assembly.Load("MediaDownloader.Downloader");
                            _finishedDownload =
                                (MediaDownloader.Downloader.Model.FinishedDownload) Activator.CreateInstance(
                                                                                        assembly.GetType(fullTypename));
                            // The nested model then reads the rest of its own object from the same
                            // reader.
                            _finishedDownload.ReadJson(jsonTextReader);
                            break;
                    }
                }
            }
        }

        public void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WriteStartObject();
            jsonTextWriter.WritePropertyName("$type");
            // The runtime type name goes first so a reader can tell audio items from plain ones;
            // ReadJson in this class skips it.
            jsonTextWriter.WriteValue(GetType().ToString());
            jsonTextWriter.WritePropertyName("FinishedDownload");
            _finishedDownload.WriteJson(jsonTextWriter);
            jsonTextWriter.WriteEndObject();
        }

        #endregion

        public virtual void Play()
        {
            // releasing background audio player because it interferes with MediaPlayerLauncher
            BackgroundAudioPlayer.Instance.Close();
            // After background audio is closed, the downloaded and search view models are told the
            // media queue owner changed, before the launcher takes over playback.
            ViewModelLocator.DownloadedStatic.MediaQueueOwnerChanged();
            ViewModelLocator.SearchStatic.MediaQueueOwnerChanged();

            // The stored isolated-storage path is used as a relative URI.
            var mediaPlayerLauncher = new MediaPlayerLauncher {Media = new Uri(IsolatedStorageFileLocation, UriKind.Relative)};
            try
            {
                mediaPlayerLauncher.Show();
            }
            catch (Exception)
            {
            }
        }

        private void DeleteDownloadPromptCompleted(MessageBoxResult result, object state)
        {
            if (result == MessageBoxResult.OK)
            {
                // Only an OK result deletes. The file is removed before the list entry, and the
                // store is disposed at the end of the block.
                using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The file path comes from this instance, while the list removal uses the
                    // state object passed by OnDeleteDownload.
                    isolatedStorageFile.DeleteFile(_finishedDownload.IsolatedStorageFileLocation);
                }
                var finishedDownloadViewModel = state as FinishedDownloadViewModel;
                // Removal is posted to the UI dispatcher because the list is bound to views and
                // the callback may not run on the UI thread.
                DispatcherHelper.UIDispatcher.BeginInvoke(
                    () => ViewModelLocator.DownloadedStatic.RemoveFromDownloads(finishedDownloadViewModel));
            }
        }
    }
}
