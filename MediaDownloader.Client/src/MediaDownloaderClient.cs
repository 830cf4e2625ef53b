using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using MediaDownloader.Client.ApplicationOperationsService;
using MediaDownloader.Client.ApplicationSessionService;
using MediaDownloader.Debug;

namespace MediaDownloader.Client
{
    /// <summary>
    /// Connects the phone to the desktop companion program: opens a session with the program's session
    /// service, keeps it alive with heartbeats and carries out what the program asks through its
    /// operations service (the list of downloaded media files, or one of them by name), posting the
    /// answer back in pieces. Events are raised on worker threads.
    /// </summary>
    public class MediaDownloaderClient
    {
        #region Constants

        /// <summary>Port the companion program's services listen on.</summary>
        public const int Port = 8733;
        public const string SessionServicePath = "/MediaDownloader/ApplicationSessionService";
        public const string OperationsServicePath = "/MediaDownloader/ApplicationOperationsService";

        /// <summary>Folder of the isolated store that holds the downloaded media files.</summary>
        public const string MediaFolder = "Downloads";

        /// <summary>Largest piece of a file posted in one call.</summary>
        public const int PieceSize = 32 * 1024;

        #endregion

        #region Fields

        /// <summary>Time between two heartbeats of a started session.</summary>
        public static TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(5);

        /// <summary>Time between asking for the next operation while none is pending.</summary>
        public static TimeSpan PollInterval = TimeSpan.FromSeconds(1);

        private static readonly MediaDownloaderClient _instance = new MediaDownloaderClient();

        private readonly object _sync = new object();
        private ApplicationSessionServiceClient _sessionClient;
        private ApplicationOperationsServiceClient _operationsClient;
        private Guid _sessionId;
        private Timer _heartbeatTimer;
        private Timer _pollTimer;
        private Operation _currentOperation;

        #endregion

        #region Public properties and events

        public static MediaDownloaderClient Instance
        {
            get { return _instance; }
        }

        /// <summary>Host of the companion program last started on.</summary>
        public string Hostname { get; private set; }

        public bool IsStarted { get; private set; }

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler ConnectionFailed;

        #endregion

        private MediaDownloaderClient()
        {
        }

        /// <summary>
        /// Opens a session with the companion program on the host; Connected or ConnectionFailed tells
        /// how it went.
        /// </summary>
        public static void Start(string host)
        {
            Log.Trace("CALL MediaDownloaderClient.Start(string)");
            _instance.Open(host);
        }

        /// <summary>Ends the session: no more heartbeats or operations; raises Disconnected.</summary>
        public void Stop()
        {
            Log.Trace("CALL MediaDownloaderClient.Stop()");
            if (Close())
            {
                Raise(Disconnected);
            }
        }

        #region Session

        private void Open(string host)
        {
            Close();
            Hostname = host;

            var binding = new BasicHttpBinding();
            EndpointAddress sessionAddress, operationsAddress;
            try
            {
                sessionAddress = GetAddress(SessionServicePath);
                operationsAddress = GetAddress(OperationsServicePath);
            }
            catch (UriFormatException)
            {
                // A typed address that is no host name.
                Raise(ConnectionFailed);
                return;
            }
            var sessionClient = new ApplicationSessionServiceClient(binding, sessionAddress);
            sessionClient.GetApplicationSessionIdCompleted += OnGetApplicationSessionIdCompleted;
            sessionClient.HearbeatCompleted += OnHeartbeatCompleted;
            lock (_sync)
            {
                _sessionClient = sessionClient;
                _operationsClient = new ApplicationOperationsServiceClient(binding, operationsAddress);
                _operationsClient.GetNextOperationCompleted += OnGetNextOperationCompleted;
                _operationsClient.PostOperationProgressCompleted += OnPostOperationProgressCompleted;
                _operationsClient.CancelPendingCompleted += OnCancelPendingCompleted;
            }

            sessionClient.GetApplicationSessionIdAsync(new ApplicationInformation
            {
                DeviceName = Environment.MachineName,
                Version = typeof(MediaDownloaderClient).Assembly.GetName().Version.ToString()
            });
        }

        private EndpointAddress GetAddress(string path)
        {
            return new EndpointAddress(String.Format("http://{0}:{1}{2}", Hostname, Port, path));
        }

        private void OnGetApplicationSessionIdCompleted(object sender, GetApplicationSessionIdCompletedEventArgs e)
        {
            lock (_sync)
            {
                if (sender != _sessionClient)
                    return;

                if (e.Error == null)
                {
                    _sessionId = e.Result;
                    IsStarted = true;
                    _heartbeatTimer = new Timer(OnHeartbeatTimer, null, HeartbeatInterval, HeartbeatInterval);
                    _pollTimer = new Timer(OnPollTimer, null, TimeSpan.Zero, Timeout.InfiniteTimeSpan);
                }
            }

            if (e.Error == null)
            {
                Raise(Connected);
            }
            else
            {
                Log.Error(e.Error);
                Close();
                Raise(ConnectionFailed);
            }
        }

        private void OnHeartbeatTimer(object state)
        {
            lock (_sync)
            {
                if (IsStarted)
                {
                    _sessionClient.HearbeatAsync(_sessionId);
                }
            }
        }

        private void OnHeartbeatCompleted(object sender, HearbeatCompletedEventArgs e)
        {
            // An error or a refused heartbeat means the program no longer knows this session.
            if (sender == _sessionClient && (e.Error != null || !e.Result))
            {
                Stop();
            }
        }

        /// <summary>Stops the timers and closes the clients; true if a session was started.</summary>
        private bool Close()
        {
            lock (_sync)
            {
                bool wasStarted = IsStarted;
                IsStarted = false;
                _currentOperation = null;
                if (_heartbeatTimer != null)
                {
                    _heartbeatTimer.Dispose();
                    _pollTimer.Dispose();
                    _heartbeatTimer = _pollTimer = null;
                }
                if (_sessionClient != null)
                {
                    _sessionClient.Abort();
                    _operationsClient.Abort();
                    _sessionClient = null;
                    _operationsClient = null;
                }
                return wasStarted;
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Operations

        private void OnPollTimer(object state)
        {
            lock (_sync)
            {
                if (IsStarted)
                {
                    _operationsClient.GetNextOperationAsync(_sessionId);
                }
            }
        }

        private void PollLater()
        {
            lock (_sync)
            {
                _currentOperation = null;
                if (IsStarted)
                {
                    _pollTimer.Change(PollInterval, Timeout.InfiniteTimeSpan);
                }
            }
        }

        private void OnGetNextOperationCompleted(object sender, GetNextOperationCompletedEventArgs e)
        {
            if (sender != _operationsClient)
                return;

            // No operation pending (or the call failed; the heartbeat tells whether the session is
            // lost): ask again later.
            if (e.Error != null || e.Result == null)
            {
                PollLater();
                return;
            }

            var operation = e.Result;
            if (operation.Type == OperationType.GetMediaFile && !MediaFileExists(operation.FileName))
            {
                CancelPending(operation);
                return;
            }

            _currentOperation = operation;
            PostProgress(operation, 0);
        }

        /// <summary>Tells the program that the phone cannot carry out the operation.</summary>
        private void CancelPending(Operation operation)
        {
            lock (_sync)
            {
                if (IsStarted)
                {
                    _operationsClient.CancelPendingAsync(_sessionId, operation.Id);
                }
            }
        }

        private void OnCancelPendingCompleted(object sender, CancelPendingCompletedEventArgs e)
        {
            if (sender == _operationsClient)
            {
                PollLater();
            }
        }

        /// <summary>Posts the piece of the operation's answer that starts at the offset.</summary>
        private void PostProgress(Operation operation, long offset)
        {
            var progress = new OperationProgress { OperationId = operation.Id, Offset = offset };
            try
            {
                if (operation.Type == OperationType.GetMediaList)
                {
                    // The list is small: the names, one a line, in one piece.
                    progress.Data = Encoding.UTF8.GetBytes(String.Join("\n", GetMediaFileNames()));
                    progress.IsCompleted = true;
                }
                else
                {
                    using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                    using (var stream = storage.OpenFile(GetMediaPath(operation.FileName), FileMode.Open, FileAccess.Read))
                    {
                        stream.Seek(offset, SeekOrigin.Begin);
                        var data = new byte[Math.Min(PieceSize, stream.Length - offset)];
                        var read = 0;
                        while (read < data.Length)
                        {
                            read += stream.Read(data, read, data.Length - read);
                        }
                        progress.Data = data;
                        progress.IsCompleted = offset + data.Length >= stream.Length;
                    }
                }
            }
            catch (IOException ex)
            {
                Log.Error(ex);
                CancelPending(operation);
                return;
            }

            lock (_sync)
            {
                if (IsStarted)
                {
                    _operationsClient.PostOperationProgressAsync(_sessionId, progress, progress);
                }
            }
        }

        private void OnPostOperationProgressCompleted(object sender, PostOperationProgressCompletedEventArgs e)
        {
            if (sender != _operationsClient)
                return;

            // The program answers false when it no longer waits for this operation.
            var progress = (OperationProgress)e.UserState;
            var operation = _currentOperation;
            if (e.Error != null || !e.Result || progress.IsCompleted || operation == null)
            {
                PollLater();
                return;
            }

            PostProgress(operation, progress.Offset + progress.Data.Length);
        }

        private static string GetMediaPath(string fileName)
        {
            return MediaFolder + "\\" + fileName;
        }

        private static bool MediaFileExists(string fileName)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return !String.IsNullOrEmpty(fileName) && storage.FileExists(GetMediaPath(fileName));
            }
        }

        private static string[] GetMediaFileNames()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return storage.GetFileNames(MediaFolder + "\\*").OrderBy(name => name).ToArray();
            }
        }

        #endregion
    }
}
