/*
 * Runs the phone's client singleton against a PcCompanion registered on a host name through
 * ServicesProxy. Each test gets its own companion folder and shortened heartbeat and poll
 * intervals, and it records the client's connection events in a queue. Dispose undoes all of this,
 * because the client instance and its intervals are static and shared by every test. Connect must
 * come first: it starts the client and waits for Connected before the PC session is used.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using MediaDownloader.Client;
using Services;
using Xunit;

namespace MediaDownloader.Tests
{
    /// <summary>The phone's link to the PC companion program (the stand-in, on its own host name).</summary>
    public class ClientTests : PhoneTest
    {
        private const string Host = "pc.test";

        private readonly PcCompanion _pc;
        /// <summary>
        /// A concurrent queue, because the client can raise its events away from the test thread.
        /// </summary>
        private readonly ConcurrentQueue<string> _events = new ConcurrentQueue<string>();
        /// <summary>
        /// Kept so Dispose can unsubscribe exactly the delegates that were added; otherwise
        /// handlers would pile up on the shared instance.
        /// </summary>
        private readonly EventHandler _connected, _disconnected, _failed;

        static ClientTests()
        {
            // Started once for the class; each test only registers and unregisters its own host.
            ServicesProxy.Start();
        }

        public ClientTests()
        {
            // 100 ms and 20 ms keep connecting and disconnecting within RunUntil's waits; Dispose
            // puts back 5 s and 1 s.
            MediaDownloaderClient.HeartbeatInterval = TimeSpan.FromMilliseconds(100);
            MediaDownloaderClient.PollInterval = TimeSpan.FromMilliseconds(20);
            // A fresh GUID-named folder beside the storage root, so no test sees another's files;
            // Dispose deletes it recursively.
            _pc = new PcCompanion(Path.Combine(IsolatedStorageFile.Root, "..", Guid.NewGuid().ToString("N")));
            _pc.Output = line => { };
            _pc.Register(Host);
            MediaDownloaderClient.Instance.Connected += _connected = (s, e) => _events.Enqueue("Connected");
            MediaDownloaderClient.Instance.Disconnected += _disconnected = (s, e) => _events.Enqueue("Disconnected");
            MediaDownloaderClient.Instance.ConnectionFailed += _failed = (s, e) => _events.Enqueue("ConnectionFailed");
        }

        public override void Dispose()
        {
            MediaDownloaderClient.Instance.Stop();
            MediaDownloaderClient.HeartbeatInterval = TimeSpan.FromSeconds(5);
            MediaDownloaderClient.PollInterval = TimeSpan.FromSeconds(1);
            MediaDownloaderClient.Instance.Connected -= _connected;
            MediaDownloaderClient.Instance.Disconnected -= _disconnected;
            MediaDownloaderClient.Instance.ConnectionFailed -= _failed;
            // Registering null drops the host, so the next test's companion can register the same
            // name.
            ServicesProxy.Register(Host, null);
            if (Directory.Exists(_pc.Folder))
            {
                Directory.Delete(_pc.Folder, true);
            }
            base.Dispose();
        }

        private void Connect()
        {
            MediaDownloaderClient.Start(Host);
            RunUntil(() => _events.Contains("Connected"));
        }

        [Fact]
        public void PcGetsTheListAndAMissingFileIsCancelled()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                storage.CreateDirectory(MediaDownloaderClient.MediaFolder);
                storage.CreateFile(MediaDownloaderClient.MediaFolder + "\\Song.mp3").Dispose();
            }
            Connect();

            // The list reflects the empty file created in the media folder before connecting.
            var list = _pc.Session.QueueList();
            RunUntil(() => list.State == PcOperationState.Done);
            Assert.Equal(new[] { "Song.mp3" }, list.Names);

            var missing = _pc.Session.QueueFile("Gone.mp3");
            // A request for a file the phone doesn't have ends Cancelled rather than Done.
            RunUntil(() => missing.State == PcOperationState.Cancelled);
        }

        [Fact]
        public void SessionEndedByPcDisconnects()
        {
            Connect();

            _pc.Session.End();
            RunUntil(() => _events.Contains("Disconnected"));

            Assert.False(MediaDownloaderClient.Instance.IsStarted);
        }
    }
}
