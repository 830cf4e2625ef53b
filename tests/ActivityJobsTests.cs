using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using MediaDownloader.Downloader.Types;
using MediaDownloader.Localization;
using MediaDownloader.ViewModel;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Phone.Net.NetworkInformation;
using PhoneHost;
using Services;
using WindowsPhone;
using Xunit;

namespace MediaDownloader.Tests
{
    public class ActivityJobsTests : AppTest
    {
        private const string WatchUrl = "http://www.youtube.com/watch?v=";

        /// <summary>Video ids whose media the YouTube stand-in holds back until their gate opens.</summary>
        private static readonly ConcurrentDictionary<string, ManualResetEventSlim> Held = new ConcurrentDictionary<string, ManualResetEventSlim>();

        /// <summary>How often each held video's media was asked for.</summary>
        private static readonly ConcurrentDictionary<string, int> Fetched = new ConcurrentDictionary<string, int>();

        private static ActivityViewModel StartActivity()
        {
            Start();
            return Locator.Activity;
        }

        /// <summary>Runs the command and answers its prompt with the text (null: cancelled).</summary>
        private static void Paste(RelayCommand command, string text)
        {
            // The answer is queued before Execute so it is already waiting when the command
            // prompts. RunPending then runs what the command posted to the dispatcher, though work
            // on a worker may still be going, which is why the tests also wait with RunUntil.
            Host.Answers.Enqueue(text);
            command.Execute(null);
            Deployment.Current.Dispatcher.RunPending();
        }

        /// <summary>Waits until the text was shown (message boxes show from a worker).</summary>
        private static void Shown(string text)
        {
            RunUntil(() => CountShown(text) > 0);
        }

        /// <summary>Runs the action while the media of the ids given waits for Held[id].</summary>
        private static void WhileHeld(Action action, params string[] ids)
        {
            foreach (var id in ids)
            {
                // A fresh, shut gate for each id replaces any gate left over from earlier use of
                // that id.
                Held[id] = new ManualResetEventSlim();
            }
            ServicesFixture.WhileReplaced(YouTubeVideos.Host, server => request =>
            {
                ManualResetEventSlim gate;
                // Only media requests (/videoplayback) for held ids wait, and every other request
                // passes straight through. The wait ends after 20 seconds even if the gate stays
                // shut, so a gate left shut slows a test instead of hanging it.
                if (request.Url.AbsolutePath == "/videoplayback" && Held.TryGetValue(request.Query("id"), out gate))
                {
                    // The request is counted before it waits, so Fetched shows that a transfer has
                    // begun while it is still blocked.
                    Fetched.AddOrUpdate(request.Query("id"), 1, (id, count) => count + 1);
                    gate.Wait(TimeSpan.FromSeconds(20));
                }
                return server(request);
            }, action);
            // Opening every gate after the action lets the held downloads finish. Setting a gate
            // that the action already opened has no effect.
            foreach (var id in ids)
            {
                Held[id].Set();
            }
        }

        [Fact]
        public void APastedLinkIsDownloadedIntoDownloaded()
        {
            var activity = StartActivity();

            Paste(activity.AddNewDownloadCommand, "http://youtu.be/pastedVideo");

            // Downloads empties once the download ends. The single finished item must then be a
            // video file of 120000 bytes in isolated storage, counted once on Home.
            RunUntil(() => activity.Downloads.Count == 0);
            var download = Assert.Single(ViewModelLocator.DownloadedStatic.Downloads);
            Assert.True(download.IsVideo);
            Assert.Equal(120000, new FileInfo(IsolatedStorageFile.GetFullPath(download.IsolatedStorageFileLocation)).Length);
            Assert.Equal(1, ViewModelLocator.HomeStatic.VideosDownloadedCount);
        }

        [Fact]
        public void ALinkIsAddedOnceAndOtherAnswersAddNothing()
        {
            var activity = StartActivity();
            WhileHeld(() =>
            {
                // A cancelled prompt (null) and an empty answer must add nothing, and a link on an
                // unknown host gets NoProviderForGivenUrl.
                Paste(activity.AddNewDownloadCommand, null);
                Paste(activity.AddNewDownloadCommand, string.Empty);
                Paste(activity.AddNewDownloadCommand, "http://example.com/watch?v=twiceVideo1");
                Shown(Strings.NoProviderForGivenUrl);

                // The first mobile link stays active because its media is held. The repeat and the
                // desktop form of the same id are both refused, giving two AlreadyDownloading
                // messages and one download, so the mobile and desktop forms count as one video.
                Paste(activity.AddNewDownloadCommand, "http://m.youtube.com/watch?v=twiceVideo1");
                Paste(activity.AddNewDownloadCommand, "http://m.youtube.com/watch?v=twiceVideo1");
                Paste(activity.AddNewDownloadCommand, WatchUrl + "twiceVideo1");
                Assert.Equal(2, CountShown(Strings.AlreadyDownloading));
                Assert.Single(activity.Downloads);
            }, "twiceVideo1");
            RunUntil(() => activity.Downloads.Count == 0);
        }

        [Fact]
        public void YouTubeAudioTakesMobileLinksInTheDesktopFormAndRefusesOthers()
        {
            var activity = StartActivity();

            // The audio command refuses a link that is not YouTube, and the test waits for
            // UseCorrectYouTubeLink to be shown.
            Paste(activity.AddNewYouTubeAudioDownloadCommand, "http://vk.com/video?v=audioVideo1");
            Shown(Strings.UseCorrectYouTubeLink);
            WhileHeld(() =>
            {
                // The mobile link is accepted for audio. A second audio paste and a video paste of
                // the same id are both refused, so AlreadyDownloading reaches 2 while the first
                // download is still held.
                Paste(activity.AddNewYouTubeAudioDownloadCommand, "http://m.youtube.com/watch?v=audioVideo1");
                Paste(activity.AddNewYouTubeAudioDownloadCommand, "http://m.youtube.com/watch?v=audioVideo1");
                Paste(activity.AddNewDownloadCommand, WatchUrl + "audioVideo1");
                RunUntil(() => CountShown(Strings.AlreadyDownloading) == 2);
            }, "audioVideo1");
            RunUntil(() => activity.Downloads.Count == 0);
            // Only the audio download finished, with 60000 bytes in total.
            var download = Assert.Single(ViewModelLocator.DownloadedStatic.Downloads);
            Assert.True(download.IsAudio);
            Assert.Equal(60000, download.BytesDownloadTotal);
        }

        [Fact]
        public void AFourthDownloadWaitsQueuedAndStartsWhenOneEnds()
        {
            var activity = StartActivity();
            WhileHeld(() =>
            {
                Paste(activity.AddNewDownloadCommand, WatchUrl + "firstVideo1");
                foreach (var id in new[] { "queueVideo2", "queueVideo3", "queueVideo4" })
                {
                    Paste(activity.AddNewDownloadCommand, WatchUrl + id);
                }
                // Three downloads run at once while the fourth waits as Queued.
                RunUntil(() => activity.Downloads.Take(3).All(d => d.State == DownloadState.Downloading));
                Assert.Equal(DownloadState.Queued, activity.Downloads[3].State);

                // Releasing only the first download lets it finish, and the queued one then
                // starts, leaving three that are all downloading.
                Held["firstVideo1"].Set();
                RunUntil(() => activity.Downloads.Count == 3 && activity.Downloads.All(d => d.State == DownloadState.Downloading));
            }, "firstVideo1", "queueVideo2", "queueVideo3", "queueVideo4");
            RunUntil(() => activity.Downloads.Count == 0);
            Assert.Equal(4, ViewModelLocator.DownloadedStatic.Downloads.Count);
        }

        [Fact]
        public void FailedDownloadsAreToldAndFreeTheirPlaces()
        {
            var activity = StartActivity();
            // A live video (its id ends in '-') has only DASH streams, none of which is downloaded.
            foreach (var id in new[] { "liveVideo1-", "liveVideo2-", "liveVideo3-", "goodVideo01" })
            {
                Paste(activity.AddNewDownloadCommand, WatchUrl + id);
            }
            // The three live videos fail and the good one finishes: three failure messages and a
            // single item in Downloaded.
            RunUntil(() => activity.Downloads.Count == 0);
            Assert.Equal(3, CountShown(Strings.NoSuitableStreamsForDownload));
            Assert.Single(ViewModelLocator.DownloadedStatic.Downloads);

            // Pasting a failed id again starts a new attempt that fails again instead of counting
            // as already downloading, so a failed download leaves no active entry behind.
            Paste(activity.AddNewDownloadCommand, WatchUrl + "liveVideo1-");
            RunUntil(() => CountShown(Strings.NoSuitableStreamsForDownload) == 4);
            Assert.Equal(0, CountShown(Strings.AlreadyDownloading));
        }

        [Fact]
        public void BackgroundDownloadsOnGsmShowTheNoticeOnce()
        {
            // With a GSM connection and background downloading on, both downloads must get a
            // BackgroundTransferService request, and the network notice is shown only once for the
            // two.
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.MobileBroadbandGsm;
            var activity = StartActivity();
            ViewModelLocator.SettingsStatic.DownloadInBackground = true;

            WhileHeld(() =>
            {
                Paste(activity.AddNewDownloadCommand, WatchUrl + "gsmVideo001");
                Paste(activity.AddNewDownloadCommand, WatchUrl + "gsmVideo002");
                RunUntil(() => activity.Downloads.All(d => d.State == DownloadState.Downloading));
                Assert.All(activity.Downloads, d => Assert.NotNull(BackgroundTransferService.Find(d.MediaDownloadTask.Id)));
            }, "gsmVideo001", "gsmVideo002");

            RunUntil(() => activity.Downloads.Count == 0);
            Assert.Equal(2, ViewModelLocator.DownloadedStatic.Downloads.Count);
            Assert.Equal(1, CountShown(Strings.NotSupportedNetworkWarning));
        }

        [Fact]
        public void LeavingAndReturningKeepsTheActiveDownloads()
        {
            var activity = StartActivity();
            WhileHeld(() =>
            {
                Paste(activity.AddNewDownloadCommand, WatchUrl + "leaveVideo1");
                // The test waits until the media request has begun, so leaving and returning
                // happen in the middle of the transfer.
                RunUntil(() => Fetched.ContainsKey("leaveVideo1"));

                Phone.Leave();
                Phone.Return();

                Assert.Equal(DownloadState.Downloading, Assert.Single(activity.Downloads).State);
            }, "leaveVideo1");
            RunUntil(() => activity.Downloads.Count == 0);
            Assert.Single(ViewModelLocator.DownloadedStatic.Downloads);
            // A single media request shows that returning kept the held download going instead of
            // requesting its media again.
            Assert.Equal(1, Fetched["leaveVideo1"]);
        }

        [Fact]
        public void ABrokenActivityFileFallsBackToTheBackupAndUnownedTransfersAreRemoved()
        {
            const string id = "0f8fad5b-d9cb-469f-a165-70867728950e";
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                storage.CreateDirectory("Data");
                // An Activity.json cut short so that it cannot be parsed, next to a backup that
                // holds one queued download with this id and its URL in CurrentDownloads.
                File.WriteAllText(IsolatedStorageFile.GetFullPath(@"Data\Activity.json"), "{\"ActiveDownloads\":[{\"$type\":\"Broken\"");
                File.WriteAllText(IsolatedStorageFile.GetFullPath(@"Data\ActivityBackup.json"),
                    "{\"ActiveDownloads\":[{\"$type\":\"MediaDownloader.ViewModel.ActiveDownloadViewModel\",\"ActiveDownload\":{\"$type\":\"MediaDownloader.Downloader.Model.ActiveDownload\"," +
                    "\"ProviderType\":\"MediaDownloader.Downloader.Providers.YouTubeDownloadProvider\",\"Id\":\"" + id + "\",\"Url\":\"" + WatchUrl + "backupVideo\",\"State\":\"Queued\"," +
                    "\"MediaDownloadTask\":{}}}],\"CurrentDownloads\":[{\"" + id + "\":\"" + WatchUrl + "backupVideo\"}]}");
            }
            // A transfer that the saved activity does not list. It must be gone from
            // BackgroundTransferService once the app has started.
            var unowned = new BackgroundTransferRequest(new Uri(WatchUrl + "unownedVide"), new Uri("/shared/transfers/unowned", UriKind.Relative));
            BackgroundTransferService.Add(unowned);

            ActivityViewModel activity = null;
            WhileHeld(() =>
            {
                // The app starts inside WhileHeld so that the restored download's media is held
                // and the download is still active when the same link is pasted.
                activity = StartActivity();

                Assert.Null(BackgroundTransferService.Find(unowned.RequestId));
                Assert.Equal(Guid.Parse(id), Assert.Single(activity.Downloads).Id);
                Paste(activity.AddNewDownloadCommand, WatchUrl + "backupVideo");
                Shown(Strings.AlreadyDownloading);
            }, "backupVideo");
            RunUntil(() => activity.Downloads.Count == 0);
            Assert.Single(ViewModelLocator.DownloadedStatic.Downloads);
        }
    }
}
