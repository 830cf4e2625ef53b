/*
 * Drives the whole app through its start command and checks what a user would see after each step.
 * Each test seeds isolated storage settings or the network type before calling Start, then acts
 * through Locator's view models and commands. Visible effects are read from Host.Shown lines such
 * as "message: …", "email: …", "toast: …" and "navigate: …". Restart, Phone.Leave/Return and Close
 * check what survives a process stop. RunUntil pumps the dispatcher until a condition holds, and
 * RunFor pumps it for a fixed time so that something which must not happen has had time to happen.
 */
using System;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MediaDownloader.Application;
using MediaDownloader.Localization;
using MediaDownloader.Search;
using MediaDownloader.ViewModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using PhoneHost;
using Services;
using WindowsPhone;
using Xunit;

namespace MediaDownloader.Tests
{
    /// <summary>The start, pages, settings, lifetime, network, trial and report jobs, each as the start command runs them.</summary>
    public class StartTests : AppTest
    {
        /// <summary>Runs the UI thread for a while, for what should not happen.</summary>
        private static void RunFor(double seconds)
        {
            // The condition is always false, so this always pumps for the full duration.
            Deployment.Current.Dispatcher.RunUntil(() => false, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void StartShowsMainPageWithTheTrayMarginInTheStoredLanguage()
        {
            // These settings are written before Start so the app reads them on its first launch.
            IsolatedStorageSettings.ApplicationSettings.Set("ShowSystemTray", true);
            IsolatedStorageSettings.ApplicationSettings.Set("SelectedCultureCode", "uk");

            Start();

            // A top margin of 15 on the pivot is what the stored tray setting is expected to
            // produce.
            Assert.Equal(15, ((Pivot)Phone.Page.FindName("mainPivot")).Margin.Top);
            Assert.Equal("uk", CultureInfo.CurrentUICulture.Name);
            Assert.Equal(typeof(MediaDownloader.AudioPlaybackAgent.AudioPlayer), Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer.AgentType);
        }

        [Fact]
        public void HomeOpensItsPagesAndBackReturnsHelpMailsThePCClientLink()
        {
            Start();
            // The lambdas defer reading each command until its pass, so it is fetched from
            // Locator.Home after the previous page has closed.
            foreach (var open in new Func<GalaSoft.MvvmLight.Command.RelayCommand>[] { () => Locator.Home.AboutCommand, () => Locator.Home.SettingsCommand, () => Locator.Home.ShowNotificationsCommand, () => Locator.Home.HelpCommand })
            {
                open().Execute(null);
                // Navigation is asynchronous, so the loop waits until MainPage is no longer the
                // current page before acting on the new one.
                RunUntil(() => !(Phone.Page is MainPage));
                if (Phone.Page is Pages.Help)
                {
                    Phone.Execute("click SendLinkToPCClient");
                    Assert.Equal(1, CountShown("email: Subject=" + MediaDownloader.Localization.Help.MDPCClientDownloadLinkSubject + "; Body=" + MediaDownloader.Localization.Help.MDPCClientDownloadLink));
                }
                Phone.Execute("back");
                RunUntil(() => Phone.Page is MainPage);
            }
            // Substring(10) strips the 10-character "navigate: " prefix, so "navigate:
            // /Pages/About.xaml" becomes "/Pages/About.xaml"; the order must match the command
            // order above.
            Assert.Equal(new[] { "/Pages/About.xaml", "/Pages/Settings.xaml", "/Pages/Notifications.xaml", "/Pages/Help.xaml" },
                Host.Shown.Where(line => line.StartsWith("navigate: /Pages/")).Select(line => line.Substring(10)));
        }

        [Fact]
        public void SettingsAreKeptAcrossARestartAndTheLanguageShowsAtOnce()
        {
            Start();
            Locator.Settings.PreferHD = true;
            Locator.Settings.DownloadInBackground = true;
            Locator.Settings.ShowSystemTray = true;
            Locator.Settings.SelectedCulture = Locator.Settings.SupportedCultures.Single(c => c.CultureCode == "ru");
            Locator.Application.VerifyAgeCommand.Execute(null);
            // A message titled in Russian before any restart shows that the language change takes
            // effect at once.
            RunUntil(() => CountShown("message: Проверка возраста") == 1);

            Restart();

            Assert.True(Locator.Settings.PreferHD && Locator.Settings.DownloadInBackground && Locator.Settings.ShowSystemTray);
            Assert.Equal("ru", Locator.Settings.SelectedCulture.CultureCode);
            // After the restart, localized strings must still come from the stored Russian
            // culture.
            Assert.Equal("Отмена", Strings.Cancel);
        }

        [Fact]
        public void LeavingSavesReturningRestoresAndClosingSaves()
        {
            Start();
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            // A fresh start has not yet written the activity file; it only appears once the app
            // saves.
            Assert.False(store.FileExists(@"Data\Activity.json"));
            var downloads = Locator.Activity.Downloads;

            Phone.Leave();
            Assert.True(store.FileExists(@"Data\Activity.json"));
            Phone.Return();
            // A different collection instance shows that Return rebuilt the downloads from the
            // saved file instead of keeping the old one.
            Assert.NotSame(downloads, Locator.Activity.Downloads);

            // The file is deleted first, so its presence after Close can only come from the save
            // made on closing.
            store.DeleteFile(@"Data\Activity.json");
            Close();
            Assert.True(store.FileExists(@"Data\Activity.json"));
        }

        [Fact]
        public void FirstStartTipsShowOnceEachAndASwipeSwitchesTheActiveViewModel()
        {
            Start();
            // The pivot's first selection, as the page loads, leaves no tab.
            Locator.Main.PivotItemSelectionChangedCommand.Execute(new SelectionChangedEventArgs(new object[0], Phone.Swipe(0).AddedItems));
            // Locator.Search is treated as an AudioPlayerViewModel; setting its non-public
            // SelectedAudio gives the player timer a track, so the timer's state depends only on
            // the active tab.
            typeof(AudioPlayerViewModel).GetField("SelectedAudio", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Locator.Search, new AudioSearchResult());
            var timer = (DispatcherTimer)typeof(AudioPlayerViewModel).GetField("AudioPlayerTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Locator.Search);

            foreach (int tab in new[] { 1, 2, 3, 1, 2, 3 })
            {
                Phone.Execute("swipe " + tab);
                // Only tab 3 enables the player timer; swiping away must stop it again.
                Assert.Equal(tab == 3, timer.IsEnabled);
            }

            // Six swipes over three tabs yield only three toasts, one tip per tab, and the second
            // round adds none.
            Assert.Equal(3, CountShown("toast: "));
            Assert.Equal(1, CountShown("toast: " + Strings.SearchTab + ": " + Strings.SearchTabNotification));
        }

        [Fact]
        public void WithoutNetworkHomeSaysSoAddAndSearchAreOffAndTheNoticeShowsOncePerInstall()
        {
            // No network type makes the app start in offline mode.
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.None;
            Start();
            RunUntil(() => CountShown("message: " + Strings.OfflineMode) == 1);
            Assert.Equal(Strings.NoInternetAccess, Locator.Home.NotificationsStatus);
            Assert.False(Locator.Activity.AddNewDownloadCommand.CanExecute(null));
            Assert.False(Locator.Search.ExpandSearchBoxCommand.CanExecute(null));

            Restart();
            // The half-second pump gives a second offline notice time to appear; the count must
            // stay at one across the restart.
            RunFor(0.5);
            Assert.Equal(1, CountShown("message: " + Strings.OfflineMode));

            // Switching the interface type while running must re-enable adding downloads and clear
            // the offline status without another restart.
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
            RunUntil(() => Locator.Activity.AddNewDownloadCommand.CanExecute(null));
            RunUntil(() => Locator.Home.NotificationsStatus != Strings.NoInternetAccess);
        }

        [Fact]
        public void TrialTimeStandsWhenTheLicenceServerRefusesAndExpiredTrialLocksAddAndSearch()
        {
            // Five hours of trial are stored before Start, so any change must come from the
            // licence server's answer.
            IsolatedStorageSettings.ApplicationSettings.Set("TrialTimeLeft", TimeSpan.FromHours(5));
            bool asked = false;
            // The wrapper only records that a request arrived and forwards it to the handler it
            // replaces, so the server's own answer is kept.
            ServicesFixture.WhileReplaced(LicenceServer.Host, server => request =>
                {
                    asked = true;
                    return server(request);
                },
                () =>
                {
                    Start();
                    RunUntil(() => asked);
                    // The extra second lets the app act on the server's reply before the stored
                    // trial time is checked.
                    RunFor(1);
                });
            Assert.Equal(TimeSpan.FromHours(5), Locator.Application.TrialTimeLeft);
            Assert.True(Locator.Activity.AddNewDownloadCommand.CanExecute(null));
            Assert.True(Locator.Search.ExpandSearchBoxCommand.CanExecute(null));

            // A zero trial time counts as expired, which must disable add and search after the
            // restart.
            IsolatedStorageSettings.ApplicationSettings.Set("TrialTimeLeft", TimeSpan.Zero);
            Restart();
            Assert.False(Locator.Activity.AddNewDownloadCommand.CanExecute(null));
            Assert.False(Locator.Search.ExpandSearchBoxCommand.CanExecute(null));
            Locator.Application.BuyCommand.Execute(null);
            Assert.Equal(1, CountShown("marketplace: ContentType=Applications"));
        }

        [Fact]
        public void ReportSuggestRateMailAndAgeVerification()
        {
            Start();
            Locator.Application.SendBugReportCommand.Execute(null);
            Locator.Application.SuggestAFeatureCommand.Execute(null);
            Locator.Application.RateAppCommand.Execute(null);
            Locator.Application.EmailUsCommand.Execute(null);
            // The bug report subject carries the app version in parentheses, and its body is still
            // empty when nothing has failed.
            Assert.Equal(1, CountShown("email: To=support@mail.example; Subject=Bug report (1.0.0.0); Body="));
            Assert.Equal(1, CountShown("email: To=support@mail.example; Subject=Suggest a feature (1.0.0.0)"));
            Assert.Equal(1, CountShown("marketplace review:"));
            Assert.Equal(1, CountShown("email: To=support@mail.example; Subject=Media Downloader"));

            // Each answer is queued before the command so the dialog consumes it; "0" is an answer
            // that matches neither button text.
            foreach (var answer in new[] { Strings.YesImOldEnough, Strings.NoImNotOldEnough, "0" })
            {
                Host.Answers.Enqueue(answer);
                Locator.Application.VerifyAgeCommand.Execute(null);
                // Only the "not old enough" answer leaves IsAgeVerified false; the setting must be
                // stored in every case.
                RunUntil(() => Host.Answers.Count == 0 && IsolatedStorageSettings.ApplicationSettings.Contains("IsAgeVerified") && Locator.Application.IsAgeVerified == (answer != Strings.NoImNotOldEnough));
            }
        }

        [Fact]
        public void AnUnhandledExceptionIsLoggedWithTheConnectionTypeAndOffersAReport()
        {
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.MobileBroadbandGsm;
            Start();
            // The queued Yes answers the report offer that the unhandled exception brings up.
            Host.Answers.Enqueue(Strings.Yes);

            // Throwing inside a dispatcher callback makes the exception reach the app's
            // unhandled-exception path rather than this test.
            Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("Broken on purpose"); });

            RunUntil(() => CountShown("Subject=Bug report") == 1);
            Assert.Equal(1, CountShown("message: " + Strings.UnexpectedError + ": " + Strings.UnexpectedErrorWarning));
            string mail = Host.Shown.Single(line => line.Contains("Subject=Bug report"));
            Assert.Contains("Broken on purpose", mail);
            // The report mail must carry both the exception message and the connection type set at
            // the start.
            Assert.Contains("MobileBroadbandGsm", mail);
        }

        [Fact]
        public void TheTrackingAddressIsCalledOncePerRunWithNetwork()
        {
            // Visits of earlier tests' runs land first.
            RunFor(1);
            int before = TrackingServer.Versions.Length;
            Start();
            // Exactly one visit is expected for this run, counted from the number recorded before
            // Start.
            RunUntil(() => TrackingServer.Versions.Length == before + 1);

            // Signalling an established connection again within the same run must not send a
            // second visit.
            Locator.Application.IsNetworkConnectionEstablished = true;
            RunFor(1);
            Assert.Equal(before + 1, TrackingServer.Versions.Length);
            // The visit must carry the running app's version.
            Assert.Equal(Locator.Application.Version, TrackingServer.Versions.Last());
        }
    }
}
