/*
 * Drives the Home tab of the whole started app. Each test seeds isolated-storage settings or the
 * network type, calls Start, acts through Locator view-model commands, then pumps the UI loop with
 * RunUntil until state settles. Downloads are made by queueing each URL on Host.Answers before
 * running the add command, so the prompt that command shows takes that answer. PC tests register a
 * PcCompanion under PcHost and drive the connect and disconnect commands; they count shown toasts
 * and prompts, and those counts keep growing across Close and a new Start. Dispose stops the
 * client singleton and clears the PcHost registration so no connection reaches the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using MediaDownloader.Application;
using MediaDownloader.Client;
using MediaDownloader.Localization;
using MediaDownloader.ViewModel;
using Microsoft.Phone.Net.NetworkInformation;
using Services;
using WindowsPhone;
using Xunit;

namespace MediaDownloader.Tests
{
    /// <summary>The Home tab's jobs: statistics, news and the PC companion, from the start.</summary>
    public class HomeJobsTests : AppTest
    {
        /// <summary>
        /// Host name the companion registers under, and the address answer that connects; Dispose
        /// clears its registration.
        /// </summary>
        private const string PcHost = "pc.test";
        private const string SongUrl = "http://203.0.113.10/mp3/1.mp3";
        private const string VideoUrl = "http://www.youtube.com/watch?v=dQw4w9WgXcQ";

        private static IsolatedStorageSettings Settings
        {
            get { return IsolatedStorageSettings.ApplicationSettings; }
        }

        /// <summary>
        /// The target is taken before queueing, so it is whatever the list holds plus one per URL:
        /// with an empty list and two URLs, the wait ends at 2. Each run of the add command
        /// consumes one queued answer, so answers and runs must stay paired in this order.
        /// </summary>
        private static void Download(params string[] urls)
        {
            int count = Locator.Downloaded.Downloads.Count + urls.Length;
            foreach (var url in urls)
            {
                Host.Answers.Enqueue(url);
                Locator.Activity.AddNewDownloadCommand.Execute(null);
            }
            RunUntil(() => Locator.Downloaded.Downloads.Count == count);
        }

        private static List<string> NewsAfterStart()
        {
            Start();
            // && binds tighter than ||, so the wait ends either once loading has stopped with a
            // status set, or as soon as new notifications are flagged.
            RunUntil(() => !Locator.Home.IsNotificationsLoading && Locator.Home.NotificationsStatus != null || Locator.Home.HasNewNotifications);
            return Locator.Home.Notifications.Select(n => n.Title).ToList();
        }

        public override void Dispose()
        {
            MediaDownloaderClient.Instance.Stop();
            ServicesProxy.Register(PcHost, null);
            base.Dispose();
        }

        [Fact]
        public void Statistics_FollowTheDownloadedListAndTheTilesOpenItFiltered()
        {
            Start();
            var changed = new List<string>();
            // Subscribed after Start, so only changes caused by the downloads below are recorded.
            Locator.Home.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            Download(SongUrl, VideoUrl);

            Assert.Equal(new object[] { 1, "117 KB", 1, "42 KB" }, new object[] { Locator.Home.VideosDownloadedCount, Locator.Home.VideosDownloadedSize, Locator.Home.AudiosDownloadedCount, Locator.Home.AudiosDownloadedSize });
            Assert.Contains("AudiosDownloadedSize", changed);
            // Removing the only audio item must drop its count to zero and format its size as 0 B.
            Locator.Downloaded.RemoveFromDownloads(Locator.Downloaded.Downloads.Single(d => d.IsAudio));
            Assert.Equal(0, Locator.Home.AudiosDownloadedCount);
            Assert.Equal("0 B", Locator.Home.AudiosDownloadedSize);

            Locator.Home.AudioTileTapCommand.Execute(null);
            Assert.Equal(DownloadsListFilter.Audio, Locator.Downloaded.DownloadsListFilter);
            Assert.Equal(2, Locator.Main.PivotSelectedIndex);
            // Reset to the first pivot so the video tile's jump back to index 2 is its own doing.
            Locator.Main.PivotSelectedIndex = 0;
            Locator.Home.VideoTileTapCommand.Execute(null);
            Assert.Equal(DownloadsListFilter.Video, Locator.Downloaded.DownloadsListFilter);
            Assert.Equal(2, Locator.Main.PivotSelectedIndex);
        }

        [Fact]
        public void News_NewerOnesComeNewestFirstWithTheirCountAndAreKeptForTheNextStart()
        {
            // An English last date older than all the news, so every item counts as new.
            Settings.Set("LastNotificationCreationDate_en", new DateTime(2013, 2, 1));

            var titles = NewsAfterStart();

            Assert.Equal(new[] { "Background downloads", "Audio from YouTube", "Welcome" }, titles);
            Assert.Equal("3", Locator.Home.NewNotificationsCount);
            // The stored date is rewritten to the value asserted here, two and a half days before
            // today, and the next start compares against it.
            Assert.Equal(DateTime.Today.AddDays(-2.5), Settings["LastNotificationCreationDate_en"]);
            Close();

            // A second start finds the same list but nothing newer than the stored date.
            Assert.Equal(titles, NewsAfterStart());
            Assert.Equal(Strings.NoNewMessages, Locator.Home.NotificationsStatus);
            Assert.All(Locator.Home.Notifications, n => Assert.False(n.IsNew));
        }

        [Fact]
        public void News_ALanguageKeepsItsOwnLastDate()
        {
            Settings.Set("LastNotificationCreationDate_en", new DateTime(2013, 4, 1));
            // Russian is picked through SelectedCultureCode, so only its older date decides what
            // is new; the English date must stay as set.
            Settings.Set("LastNotificationCreationDate_ru", new DateTime(2013, 2, 1));
            Settings.Set("SelectedCultureCode", "ru");

            Assert.Equal(3, NewsAfterStart().Count);
            Assert.Equal(DateTime.Today.AddDays(-2.5), Settings["LastNotificationCreationDate_ru"]);
            Assert.Equal(new DateTime(2013, 4, 1), Settings["LastNotificationCreationDate_en"]);
        }

        [Fact]
        public void News_NoNetworkOrAFailedFetchSaysSo()
        {
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.None;
            NewsAfterStart();
            Assert.Equal(Strings.NoInternetAccess, Locator.Home.NotificationsStatus);
            Close();

            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
            // With the network restored, the notifications service answers 500, but only for this
            // start.
            ServicesFixture.WhileReplaced("notifications.example", server => request => ServiceResponse.Text("down", status: 500), () => NewsAfterStart());
            Assert.Equal(Strings.UnableToReceiveNotifications, Locator.Home.NotificationsStatus);
        }

        [Fact]
        public void PcOnWiFi_AsksTheAddressUntilOneConnectsRemembersItAndGetsAFile()
        {
            // The companion keeps its files in a pc folder under the isolated-storage root; its
            // log lines are discarded.
            var pc = new PcCompanion(Path.Combine(IsolatedStorageFile.Root, "pc")) { Output = line => { } };
            pc.Register(PcHost);
            Start();
            Download(SongUrl);

            // The first answer names a host nobody serves, so connecting fails and the prompt is
            // shown again with FailedToConnect; the second answer connects. Each prompt must
            // appear exactly once.
            Host.Answers.Enqueue("nobody.test");
            Host.Answers.Enqueue(PcHost);
            Locator.Home.ConnectToPCCommand.Execute(null);
            RunUntil(() => Locator.Home.IsConnectedToPCClient && CountShown("toast: " + string.Format(Strings.ConnectedTo, PcHost)) == 1);
            Assert.Equal(1, CountShown("input: " + Strings.ConnectToPCClient2));
            Assert.Equal(1, CountShown("input: " + Strings.FailedToConnect));

            // The companion asks for the song by file name, and the received bytes must equal the
            // stored download.
            var file = pc.Session.QueueFile("1.mp3");
            RunUntil(() => file.State == PcOperationState.Done);
            Assert.Equal(File.ReadAllBytes(IsolatedStorageFile.GetFullPath(Locator.Downloaded.Downloads[0].IsolatedStorageFileLocation)), File.ReadAllBytes(file.Path));

            Locator.Home.DisconnectFromPCCommand.Execute(null);
            RunUntil(() => CountShown("toast: " + string.Format(Strings.DisconnectedFrom, PcHost)) == 1);
            Assert.False(Locator.Home.IsConnectedToPCClient);
            Close();

            Start();
            // After a restart the remembered address is used: the toast count reaches 2 while the
            // address prompt stays at 1.
            Locator.Home.ConnectToPCCommand.Execute(null);
            RunUntil(() => CountShown("toast: " + string.Format(Strings.ConnectedTo, PcHost)) == 2);
            Assert.Equal(1, CountShown("input: " + Strings.ConnectToPCClient2));
        }

        [Fact]
        public void PcOnEthernet_UsesTheUsbAddressAndWarnsWhenItFails()
        {
            // On Ethernet the USB address is used without a prompt and is not stored as
            // MDClientIP.
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Ethernet;
            Start();

            Locator.Home.ConnectToPCCommand.Execute(null);
            RunUntil(() => Locator.Home.IsConnectedToPCClient);
            Assert.Equal(1, CountShown("toast: " + string.Format(Strings.ConnectedTo, PcCompanion.UsbHost)));
            Assert.False(Settings.Contains("MDClientIP"));
            Locator.Home.DisconnectFromPCCommand.Execute(null);

            // The USB address answers 404 only inside this block. That must end in a warning toast
            // and never in an address prompt during the whole test.
            ServicesFixture.WhileReplaced(PcCompanion.UsbHost, server => request => ServiceResponse.Text("Not found", status: 404), () =>
            {
                Locator.Home.ConnectToPCCommand.Execute(null);
                RunUntil(() => CountShown("toast: " + Strings.FailedToConnectToClientWarning) == 1);
            });
            Assert.Equal(0, CountShown("input: "));
            Assert.False(Locator.Home.IsConnectedToPCClient);
        }
    }
}
