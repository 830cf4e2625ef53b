using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Coding4Fun.Phone.Controls;
using MediaDownloader.Application;
using MediaDownloader.Debug;
using MediaDownloader.Downloader;
using MediaDownloader.Downloader.Model;
using MediaDownloader.Downloader.Types;
using MediaDownloader.Localization;
using Newtonsoft.Json;

namespace MediaDownloader.ViewModel
{
    /// <summary>
    /// One entry of the Activity list over a download of the downloader. It waits queued while
    /// ActivityViewModel.AskForQueuing says so, and when completed hands the download to the
    /// Downloaded list and leaves the Activity list; when failed it tells the user and leaves it.
    /// </summary>
    public class ActiveDownloadViewModel : MediaDownloaderViewModelBase, IJsonSerializable
    {
        #region Fields

        /// <summary>
        /// The entry of each download this process has run, by Id: a return to the app that kept
        /// running reads the list back from its file, and the entries read follow these downloads.
        /// </summary>
        private static readonly Dictionary<Guid, ActiveDownloadViewModel> Running = new Dictionary<Guid, ActiveDownloadViewModel>();

        private ActiveDownload _activeDownload;

        #endregion

        #region Public properties

        public Guid Id
        {
            get { return _activeDownload.Id; }
        }

        public DownloadState State
        {
            get { return _activeDownload.State; }
        }

        public MediaDownloadTask MediaDownloadTask
        {
            get { return _activeDownload.MediaDownloadTask; }
        }

        public string MediaTitle
        {
            get { return _activeDownload.MediaInfo != null ? _activeDownload.MediaInfo.Title : _activeDownload.Url; }
        }

        public long BytesDownloaded
        {
            get { return _activeDownload.BytesDownloaded; }
        }

        public long BytesDownloadTotal
        {
            get { return _activeDownload.BytesDownloadTotal; }
        }

        /// <summary>
        /// Percent done, 0 while the size is not known yet.
        /// </summary>
        public double Progress
        {
            get { return BytesDownloadTotal > 0 ? 100.0 * BytesDownloaded / BytesDownloadTotal : 0; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// For reading back with ReadJson; UpdateAfterDeserialization attaches it afterwards.
        /// </summary>
        public ActiveDownloadViewModel()
        {
        }

        public ActiveDownloadViewModel(ActiveDownload activeDownload)
        {
            _activeDownload = activeDownload;
            _activeDownload.PropertyChanged += OnActiveDownloadPropertyChanged;
            Running[Id] = this;
            TriggerDownloadingSinceQueueReleased();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the download while it is queued and the queue has room.
        /// </summary>
        public void TriggerDownloadingSinceQueueReleased()
        {
            Log.Trace("CALL ActiveDownloadViewModel.TriggerDownloadingSinceQueueReleased()");
            if (State == DownloadState.Queued && !ViewModelLocator.ActivityStatic.AskForQueuing())
            {
                _activeDownload.Start();
            }
        }

        /// <summary>
        /// After restoring: one this process still runs is taken over from its former entry; else
        /// a finished download is handed on, a queued one waits for room, any other is re-attached
        /// to its transfer or started again.
        /// </summary>
        public void UpdateAfterDeserialization()
        {
            Log.Trace("CALL ActiveDownloadViewModel.UpdateAfterDeserialization()");
            ActiveDownloadViewModel running;
            if (Running.TryGetValue(Id, out running))
            {
                running._activeDownload.PropertyChanged -= running.OnActiveDownloadPropertyChanged;
                _activeDownload = running._activeDownload;
            }
            Running[Id] = this;
            _activeDownload.PropertyChanged += OnActiveDownloadPropertyChanged;
            if (State == DownloadState.Completed)
            {
                Finish();
            }
            else if (State == DownloadState.Queued)
            {
                TriggerDownloadingSinceQueueReleased();
            }
            else if (running == null)
            {
                _activeDownload.Resume();
            }
        }

        /// <summary>
        /// Leaves the Activity list: a completed download goes to the Downloaded list, a failed one is told.
        /// </summary>
        private void Finish()
        {
            _activeDownload.PropertyChanged -= OnActiveDownloadPropertyChanged;
            if (State == DownloadState.Completed)
            {
                ViewModelLocator.DownloadedStatic.AddFinishedDownload(_activeDownload);
            }
            else
            {
                var toastPrompt = new ToastPrompt
                {
                    // The downloader fails with its own exception when no stream fits, else the transfer failed.
                    Message = _activeDownload.Error is MediaDownloaderException ? Strings.NoSuitableStreamsForDownload : Strings.NetworkErrorMessage,
                    TextWrapping = TextWrapping.Wrap,
                    MillisecondsUntilHidden = 2500
                };
                toastPrompt.Show();
            }
            ViewModelLocator.ActivityStatic.Downloads.Remove(this);
        }

        private void OnActiveDownloadPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
            if (e.PropertyName == "BytesDownloaded" || e.PropertyName == "BytesDownloadTotal")
            {
                RaisePropertyChanged("Progress");
            }
            else if (e.PropertyName == "State" && (State == DownloadState.Completed || State == DownloadState.Failed))
            {
                Finish();
            }
        }

        #endregion

        #region Implementation of IJsonSerializable

        public void ReadJson(JsonTextReader jsonTextReader)
        {
            while (jsonTextReader.Read())
            {
                if (jsonTextReader.TokenType == JsonToken.EndObject)
                {
                    break;
                }
                if (jsonTextReader.TokenType == JsonToken.PropertyName && (string)jsonTextReader.Value == "ActiveDownload")
                {
                    // The nested model reads from its own start to its own end object.
                    _activeDownload = new ActiveDownload();
                    _activeDownload.ReadJson(jsonTextReader);
                }
            }
        }

        public void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WriteStartObject();
            jsonTextWriter.WritePropertyName("$type");
            jsonTextWriter.WriteValue(GetType().ToString());
            jsonTextWriter.WritePropertyName("ActiveDownload");
            _activeDownload.WriteJson(jsonTextWriter);
            jsonTextWriter.WriteEndObject();
        }

        #endregion
    }
}
