/*
 * Takes one download through its states. Start, or Resume after reading back, decides whether to
 * ask the provider for media info. BeginTransfer then names the target file and hands the link's
 * URL and a temporary path to MediaDownloadTask. The task calls back OnProgress, OnWaiting and
 * OnTransferCompleted from its own thread or from service events, and each of these is passed
 * through Dispatch onto the UI dispatcher before any property is set. WriteProperties and
 * ReadProperty extend Download's JSON with the id, URL, state, byte count and task.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using MediaDownloader.Application;
using MediaDownloader.Downloader.Providers;
using MediaDownloader.Downloader.Types;
using Newtonsoft.Json;

namespace MediaDownloader.Downloader.Model
{
    /// <summary>
    /// A download from the moment it is added until its file is in isolated storage. It waits as
    /// Queued until Start; then it gets the media info (unless it was handed one), picks the link
    /// and transfers it through its MediaDownloadTask into /shared/transfers, from where the file is
    /// moved to IsolatedStorageFileLocation. State and bytes change on the UI thread and are
    /// reported through PropertyChanged.
    /// </summary>
    public class ActiveDownload : Download
    {
        private const string DownloadsFolder = "Downloads";
        /// <summary>
        /// The background transfer service only downloads into /shared/transfers, so both transfer
        /// kinds write their temporary file here, one per download.
        /// </summary>
        private const string TransfersFolder = "/shared/transfers";
        /// <summary>
        /// Each of these characters in the artist or title becomes '_' in the file name, e.g.
        /// "AC/DC - Live?" becomes "AC_DC - Live_".
        /// </summary>
        private const string InvalidFileNameChars = "\\/:*?\"<>|";

        /// <summary>
        /// This is null after reading back from JSON, and Start then creates the provider from
        /// ProviderType.
        /// </summary>
        private DownloadProvider _provider;
        private DownloadState _state;
        private long _bytesDownloaded;

        /// <summary>
        /// For reading back with ReadJson.
        /// </summary>
        public ActiveDownload()
        {
            // The task always exists, so Resume and WriteProperties can use it. ReadProperty
            // replaces it with the stored one.
            MediaDownloadTask = new MediaDownloadTask();
        }

        /// <summary>
        /// mediaInfo may be null, and Start then asks the provider for it. The new Id also names
        /// the temporary transfer file.
        /// </summary>
        internal ActiveDownload(string url, DownloadProvider provider, MediaInfo mediaInfo)
            : this()
        {
            Id = Guid.NewGuid();
            Url = url;
            _provider = provider;
            ProviderType = provider.GetType();
            MediaInfo = mediaInfo;
        }

        public Guid Id { get; private set; }

        public string Url { get; private set; }

        public MediaDownloadTask MediaDownloadTask { get; private set; }

        public DownloadState State
        {
            get { return _state; }
            private set { _state = value; RaisePropertyChanged("State"); }
        }

        public long BytesDownloaded
        {
            get { return _bytesDownloaded; }
            private set { _bytesDownloaded = value; RaisePropertyChanged("BytesDownloaded"); }
        }

        /// <summary>
        /// Why the download failed; not kept across a restart.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// This depends only on Id, e.g. /shared/transfers/&lt;Id&gt;, so after reading back
        /// OnTransferCompleted still finds the same file.
        /// </summary>
        private string TransferLocation
        {
            get { return TransfersFolder + "/" + Id; }
        }

        /// <summary>
        /// Starts a queued download, or starts a failed one over.
        /// </summary>
        public void Start()
        {
            // Activator.CreateInstance needs a public parameterless constructor on the provider
            // type.
            if (_provider == null)
            {
                _provider = (DownloadProvider)Activator.CreateInstance(ProviderType);
            }
            // Clearing these first makes a restart after Failed show no old error and count from
            // zero.
            Error = null;
            BytesDownloaded = 0;

            // Info given at construction, or kept from an earlier attempt that got past the
            // lookup, skips the lookup.
            if (MediaInfo != null)
            {
                BeginTransfer();
                return;
            }

            State = DownloadState.Initializing;
            // The provider's callback may come on any thread, so its result is handled through
            // Dispatch. An exception in the info fails the download before any link is chosen.
            _provider.ReceiveMediaInfo(Url, mediaInfo => Dispatch(() =>
            {
                if (mediaInfo.Exception != null)
                {
                    Fail(mediaInfo.Exception);
                    return;
                }
                MediaInfo = mediaInfo;
                BeginTransfer();
            }));
        }

        /// <summary>
        /// After reading back: a background transfer that the phone still has is followed again;
        /// an unfinished one that is gone, or a foreground one, starts over.
        /// </summary>
        public void Resume()
        {
            // Queued downloads wait for Start, and completed or failed ones are left as they are.
            // Any other state was cut off while running.
            if (State == DownloadState.Queued || State == DownloadState.Completed || State == DownloadState.Failed)
            {
                return;
            }
            // Reattach only succeeds for a background request that the service still has. A
            // foreground transfer ended with the process, so Start runs again from zero and looks
            // up the info only if MediaInfo is missing.
            if (!MediaDownloadTask.Reattach(this))
            {
                Start();
            }
        }

        private void BeginTransfer()
        {
            // A null link, when no stream fits, fails the download before anything is written.
            Link = _provider.ChooseLink(MediaInfo, IsolatedStorageSettings.ApplicationSettings.GetOrDefault<bool>("PreferHD"));
            if (Link == null)
            {
                Fail(new MediaDownloaderException("No suitable link"));
                return;
            }

            var audioInfo = MediaInfo as AudioInfo;
            // For audio with artist "A" and title "T" this gives "A - T". For a video, or for
            // audio with an empty artist, it gives the title alone.
            var name = (audioInfo != null && !string.IsNullOrEmpty(audioInfo.Artist) ? audioInfo.Artist + " - " : string.Empty) + MediaInfo.Title;
            name = new string(name.Select(c => InvalidFileNameChars.IndexOf(c) < 0 ? c : '_').ToArray());
            // This gives e.g. Downloads/A - T.mp4, with the link's MediaFormat as the extension.
            // Downloads with the same name share this location, and a later one replaces the
            // earlier file.
            IsolatedStorageFileLocation = DownloadsFolder + "/" + name + "." + Link.MediaFormat;

            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The folder must exist before either transfer kind writes into it.
                storage.CreateDirectory(TransfersFolder);
            }

            State = DownloadState.Downloading;
            // The setting is read on each transfer, so changing it only affects the next start.
            MediaDownloadTask.InBackground = IsolatedStorageSettings.ApplicationSettings.GetOrDefault<bool>("DownloadInBackground");
            try
            {
                // A synchronous exception while starting, such as the background service refusing
                // the request, fails the download here rather than through OnTransferCompleted.
                MediaDownloadTask.Start(this, Link.Url, TransferLocation);
            }
            catch (Exception e)
            {
                Fail(e);
            }
        }

        /// <summary>
        /// A total of 0 or less, such as ContentLength -1 when the length is unknown, keeps the
        /// last known total.
        /// </summary>
        internal void OnProgress(long bytesReceived, long totalBytesToReceive)
        {
            Dispatch(() =>
            {
                BytesDownloaded = bytesReceived;
                if (totalBytesToReceive > 0)
                {
                    BytesDownloadTotal = totalBytesToReceive;
                }
            });
        }

        /// <summary>
        /// Only these two states alternate while a transfer runs.
        /// </summary>
        internal void OnWaiting(bool waiting)
        {
            Dispatch(() => State = waiting ? DownloadState.Waiting : DownloadState.Downloading);
        }

        /// <summary>
        /// The transfer ended, with the error when it failed.
        /// </summary>
        internal void OnTransferCompleted(Exception error)
        {
            // On success the temporary file is moved into Downloads, replacing any file of the
            // same name, and both byte counts are set to the real file length, overriding reported
            // totals. Any failure, whether passed in or thrown by the storage calls, deletes the
            // temporary file and ends in Fail.
            Dispatch(() =>
            {
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    try
                    {
                        if (error == null)
                        {
                            storage.CreateDirectory(DownloadsFolder);
                            if (storage.FileExists(IsolatedStorageFileLocation))
                            {
                                storage.DeleteFile(IsolatedStorageFileLocation);
                            }
                            storage.MoveFile(TransferLocation, IsolatedStorageFileLocation);
                            using (var file = storage.OpenFile(IsolatedStorageFileLocation, FileMode.Open, FileAccess.Read))
                            {
                                BytesDownloadTotal = BytesDownloaded = file.Length;
                            }
                            State = DownloadState.Completed;
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }

                    // This is reached only on failure; it removes the partial file so it does not
                    // stay in /shared/transfers.
                    if (storage.FileExists(TransferLocation))
                    {
                        storage.DeleteFile(TransferLocation);
                    }
                }
                Fail(error);
            });
        }

        /// <summary>
        /// Error is set before State, so a handler reacting to the change to Failed already sees
        /// the reason.
        /// </summary>
        private void Fail(Exception error)
        {
            Error = error;
            State = DownloadState.Failed;
        }

        /// <summary>
        /// BeginInvoke queues the action and returns at once, so the transfer thread never waits,
        /// and queued callbacks run on the UI thread in order.
        /// </summary>
        private static void Dispatch(Action action)
        {
            Deployment.Current.Dispatcher.BeginInvoke(action);
        }

        #region Json

        /// <summary>
        /// The provider instance is not written; Start rebuilds it from ProviderType, which the
        /// base writes.
        /// </summary>
        protected override void WriteProperties(JsonTextWriter jsonTextWriter)
        {
            base.WriteProperties(jsonTextWriter);
            jsonTextWriter.WritePropertyName("Id");
            jsonTextWriter.WriteValue(Id.ToString());
            jsonTextWriter.WritePropertyName("Url");
            jsonTextWriter.WriteValue(Url);
            jsonTextWriter.WritePropertyName("State");
            jsonTextWriter.WriteValue(State.ToString());
            jsonTextWriter.WritePropertyName("BytesDownloaded");
            jsonTextWriter.WriteValue(BytesDownloaded);
            jsonTextWriter.WritePropertyName("MediaDownloadTask");
            Serializer.Serialize(jsonTextWriter, MediaDownloadTask);
        }

        protected override void ReadProperty(string name, JsonTextReader jsonTextReader)
        {
            switch (name)
            {
                case "Id":
                    // Each case expects the reader already on the value, as Download.ReadJson
                    // leaves it. The private setters raise PropertyChanged during reading too.
                    Id = Guid.Parse((string)jsonTextReader.Value);
                    break;
                case "Url":
                    Url = (string)jsonTextReader.Value;
                    break;
                case "State":
                    // State is stored by enum name, so a stored name that is no longer a
                    // DownloadState member makes Enum.Parse throw.
                    State = (DownloadState)Enum.Parse(typeof(DownloadState), (string)jsonTextReader.Value);
                    break;
                case "BytesDownloaded":
                    BytesDownloaded = Convert.ToInt64(jsonTextReader.Value);
                    break;
                case "MediaDownloadTask":
                    // Deserialize reads the whole nested object, which leaves ReadJson's loop to
                    // go on after it. Only the task's public Id and InBackground come back;
                    // Reattach or Start links it to this download again.
                    MediaDownloadTask = Serializer.Deserialize<MediaDownloadTask>(jsonTextReader);
                    break;
                default:
                    base.ReadProperty(name, jsonTextReader);
                    break;
            }
        }

        #endregion
    }
}
