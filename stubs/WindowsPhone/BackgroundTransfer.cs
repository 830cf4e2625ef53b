// Stand-in for the Windows Phone platform: background transfers. Each request added to the service
// really downloads over HTTP (through this process's proxy) into its isolated storage location on a
// worker, raising status and progress events from there, and stays listed until removed.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Phone.BackgroundTransfer
{
    /// <summary>
    /// This enum has only None, Transferring and Completed. The phone's enum also has waiting and
    /// paused states, which no request here ever reports.
    /// </summary>
    public enum TransferStatus
    {
        None,
        Transferring,
        Completed
    }

    [Flags]
    public enum TransferPreferences
    {
        /// <summary>
        /// Only the combined value is defined here. The phone's enum also names None, AllowCellular
        /// and AllowBattery.
        /// </summary>
        AllowCellularAndBattery = 3
    }

    public class BackgroundTransferEventArgs : EventArgs
    {
        public BackgroundTransferEventArgs(BackgroundTransferRequest request)
        {
            Request = request;
        }

        public BackgroundTransferRequest Request { get; private set; }
    }

    public sealed class BackgroundTransferRequest : IDisposable
    {
        internal volatile bool Removed;

        public BackgroundTransferRequest(Uri requestUri, Uri downloadLocation)
        {
            RequestId = Guid.NewGuid().ToString();
            RequestUri = requestUri;
            DownloadLocation = downloadLocation;
            TotalBytesToReceive = -1;
        }

        public string RequestId { get; private set; }
        public Uri RequestUri { get; private set; }
        public Uri DownloadLocation { get; set; }
        /// <summary>
        /// TransferPreferences is stored but never read here, so every download runs at once; on
        /// the phone it decides whether a transfer may use cellular data or battery power.
        /// </summary>
        public TransferPreferences TransferPreferences { get; set; }
        public TransferStatus TransferStatus { get; private set; }
        public long BytesReceived { get; private set; }
        public long TotalBytesToReceive { get; private set; }
        public Exception TransferError { get; private set; }
        public int StatusCode { get; private set; }

        public event EventHandler<BackgroundTransferEventArgs> TransferStatusChanged;
        public event EventHandler<BackgroundTransferEventArgs> TransferProgressChanged;

        internal async Task Run()
        {
            try
            {
                SetStatus(TransferStatus.Transferring);
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(RequestUri, HttpCompletionOption.ResponseHeadersRead))
                {
                    StatusCode = (int)response.StatusCode;
                    if (response.IsSuccessStatusCode)
                    {
                        TotalBytesToReceive = response.Content.Headers.ContentLength ?? -1;
                        using (var input = await response.Content.ReadAsStreamAsync())
                        using (var output = File.Create(IsolatedStorageFile.GetFullPath(DownloadLocation.OriginalString)))
                        {
                            var buffer = new byte[64 * 1024];
                            int read;
                            while (!Removed && (read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                output.Write(buffer, 0, read);
                                BytesReceived += read;
                                Raise(TransferProgressChanged);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TransferError = e;
            }
            SetStatus(TransferStatus.Completed);
        }

        private void SetStatus(TransferStatus status)
        {
            TransferStatus = status;
            Raise(TransferStatusChanged);
        }

        private void Raise(EventHandler<BackgroundTransferEventArgs> handler)
        {
            if (handler != null && !Removed)
            {
                handler(this, new BackgroundTransferEventArgs(this));
            }
        }

        public void Dispose()
        {
        }
    }

    public static class BackgroundTransferService
    {
        private static readonly List<BackgroundTransferRequest> All = new List<BackgroundTransferRequest>();

        /// <summary>
        /// On the phone each read of Requests gives new request objects, so event handlers must be
        /// attached again after every read. This stub returns the same objects each time, so
        /// handlers attached earlier stay in place.
        /// </summary>
        public static IEnumerable<BackgroundTransferRequest> Requests
        {
            get { lock (All) return All.ToArray(); }
        }

        /// <summary>As on the phone, the file must go under /shared/transfers.</summary>
        public static void Add(BackgroundTransferRequest request)
        {
            if (!request.DownloadLocation.OriginalString.Replace('\\', '/').TrimStart('/').StartsWith("shared/transfers/"))
            {
                throw new ArgumentException("Download location must be under /shared/transfers.");
            }
            lock (All) All.Add(request);
            Task.Run(request.Run);
        }

        public static void Remove(BackgroundTransferRequest request)
        {
            // Removing only sets a flag here. The download loop stops at its next read, and Raise
            // drops every later event, including the final Completed status.
            request.Removed = true;
            lock (All) All.Remove(request);
        }

        public static BackgroundTransferRequest Find(string requestId)
        {
            lock (All) return All.Find(request => request.RequestId == requestId);
        }
    }
}
