/*
 * Moves the bytes for one ActiveDownload and reports back through its OnProgress, OnWaiting and
 * OnTransferCompleted. Start takes one of two paths: a BackgroundTransferRequest whose events are
 * followed, or a thread-pool worker that copies the HTTP response into isolated storage. Only Id
 * and InBackground are public state, so after reading back the task does not know its download
 * until Reattach or Start sets _download.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Threading;
using Microsoft.Phone.BackgroundTransfer;

namespace MediaDownloader.Downloader.Model
{
    /// <summary>
    /// The transfer behind an active download: over HTTP on a worker while the app runs, or, when
    /// InBackground, as a request of the phone's BackgroundTransferService, whose RequestId is
    /// then the task's Id.
    /// </summary>
    public class MediaDownloadTask
    {
        /// <summary>
        /// The foreground copy reads at most 65536 bytes at a time and reports progress once per
        /// chunk read.
        /// </summary>
        private const int BufferSize = 64 * 1024;

        private ActiveDownload _download;

        /// <summary>
        /// This is random GUID text for a foreground transfer, and the service's RequestId for a
        /// background one, which Reattach uses to find it again.
        /// </summary>
        public string Id { get; set; }

        public bool InBackground { get; set; }

        internal void Start(ActiveDownload download, string url, string transferLocation)
        {
            _download = download;
            if (InBackground)
            {
                // The relative URI is the download location in the app's isolated storage.
                // AllowCellularAndBattery lets the request run without Wi-Fi or external power,
                // which the service otherwise waits for.
                var request = new BackgroundTransferRequest(new Uri(url, UriKind.Absolute), new Uri(transferLocation, UriKind.Relative))
                    {
                        TransferPreferences = TransferPreferences.AllowCellularAndBattery
                    };
                Id = request.RequestId;
                // The handlers are attached before Add, so no status change after queueing is
                // missed.
                Follow(request);
                BackgroundTransferService.Add(request);
                return;
            }

            Id = Guid.NewGuid().ToString();
            // Transfer runs off the UI thread, so Start returns before any byte arrives.
            ThreadPool.QueueUserWorkItem(state => Transfer(url, transferLocation));
        }

        /// <summary>
        /// Follows the background request with this Id again; false when there is none.
        /// </summary>
        internal bool Reattach(ActiveDownload download)
        {
            // A foreground task, or one that never started, has nothing to find, so the download
            // starts over.
            var request = InBackground && Id != null ? BackgroundTransferService.Find(Id) : null;
            if (request == null)
            {
                return false;
            }
            _download = download;
            Follow(request);
            // The current status is replayed once, since the request may have finished or changed
            // while the app was away. A completed request is thus finished here.
            OnTransferStatusChanged(this, new BackgroundTransferEventArgs(request));
            return true;
        }

        private void Transfer(string url, string transferLocation)
        {
            Exception error = null;
            try
            {
                // Every stream and the file are disposed before OnTransferCompleted runs, so the
                // file is closed by the time it is moved.
                using (var response = WebRequest.Create(url).GetResponse())
                using (var input = response.GetResponseStream())
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                using (var output = storage.OpenFile(transferLocation, FileMode.Create))
                {
                    var buffer = new byte[BufferSize];
                    long received = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        received += read;
                        // ContentLength is -1 when the server sends no length, and OnProgress then
                        // keeps the old total.
                        _download.OnProgress(received, response.ContentLength);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure from the request, the stream or the file becomes the error passed on.
                // The partial file is left for OnTransferCompleted to delete.
                error = e;
            }
            _download.OnTransferCompleted(error);
        }

        private void Follow(BackgroundTransferRequest request)
        {
            request.TransferProgressChanged += OnTransferProgressChanged;
            request.TransferStatusChanged += OnTransferStatusChanged;
        }

        private void OnTransferProgressChanged(object sender, BackgroundTransferEventArgs e)
        {
            _download.OnProgress(e.Request.BytesReceived, e.Request.TotalBytesToReceive);
        }

        /// <summary>
        /// A completed request is removed from the service, as the phone wants, and ends the
        /// download: failed with its error, or with its HTTP status when that is not a success.
        /// </summary>
        private void OnTransferStatusChanged(object sender, BackgroundTransferEventArgs e)
        {
            var request = e.Request;
            switch (request.TransferStatus)
            {
                case TransferStatus.Completed:
                    // The handlers are detached before the request leaves the service, so this
                    // task gets no more events from it.
                    request.TransferProgressChanged -= OnTransferProgressChanged;
                    request.TransferStatusChanged -= OnTransferStatusChanged;
                    BackgroundTransferService.Remove(request);
                    // A transfer error comes first. Otherwise 200 and 206 count as success, and
                    // any other status, e.g. 404, becomes a WebException "HTTP status 404".
                    _download.OnTransferCompleted(request.TransferError ??
                        (request.StatusCode == 200 || request.StatusCode == 206 ? null : new WebException("HTTP status " + request.StatusCode)));
                    break;
                // Transferring means bytes are flowing. Every other status apart from Completed,
                // such as waiting for a network or for power, shows as Waiting.
                case TransferStatus.Transferring:
                    _download.OnWaiting(false);
                    break;
                default:
                    _download.OnWaiting(true);
                    break;
            }
        }
    }
}
