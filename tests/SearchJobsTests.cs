/*
 * Drives the search tab of the started app as a user would. Type feeds lines to Phone.Execute that
 * set view-model properties, run commands, press back, click or use the volume keys, and RunUntil
 * pumps the UI loop until results, pages or shown messages appear. ServicesFixture.WhileReplaced
 * swaps a service for one block, so its answers can be delayed, cut short, failed or left hanging.
 * CountShown counts what the phone displayed. The tests cover paging, stale answers, page sizes
 * and streams by connection type, audio sign-in, error reports, the background-audio playlist, and
 * downloads moving through Activity into Downloaded.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MediaDownloader.Application;
using MediaDownloader.Downloader.Providers;
using MediaDownloader.Messages;
using MediaDownloader.Pages;
using MediaDownloader.Search;
using MediaDownloader.ViewModel;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Net.NetworkInformation;
using PhoneHost;
using Services;
using WindowsPhone;
using Xunit;

namespace MediaDownloader.Tests
{
    /// <summary>The search jobs, each typed as the start command takes it.</summary>
    public class SearchJobsTests : AppTest
    {
        /// <summary>
        /// Kept for WhileStopped, which takes the services down while a search runs.
        /// </summary>
        private readonly ServicesFixture _services;

        public SearchJobsTests(ServicesFixture services)
        {
            _services = services;
        }

        private static void Type(params string[] lines)
        {
            foreach (string line in lines)
            {
                Phone.Execute(line);
            }
        }

        /// <summary>Types the query and Enter, then runs the UI thread until the search is over.</summary>
        private static void Search(string query)
        {
            Type("set Search.Query " + query, "run Search.QueryTextBoxKeyDownCommand Enter");
            // Results may still be arriving after this, so callers that need them wait again.
            RunUntil(() => !Locator.Main.IsBusy);
        }

        private static AudioSearchResult Audio(int index)
        {
            return (AudioSearchResult)Locator.Search.Results[index];
        }

        private static void SearchAudio(string query)
        {
            Type("set Search.IsAudioMode true");
            Search(query);
            RunUntil(() => Locator.Search.Results.Count > 0);
        }

        [Fact]
        public void VideoSearchFindsAPageTheSameQueryOnlyDropsTheKeyboardAndTheNextPageAppends()
        {
            Start();
            // Counts keyboard-dismiss messages.
            int dropped = 0;
            Messenger.Default.Register<DismissSIPOnSearchMessage>(this, message => dropped++);

            Search("cats & dogs #1");
            RunUntil(() => Locator.Search.Results.Count == 20);
            // The same query again: the keyboard is dropped, giving two messages, but no search
            // runs.
            Type("run Search.QueryTextBoxKeyDownCommand Enter");
            Assert.False(Locator.Main.IsBusy);
            Assert.Equal(2, dropped);
            // A blank query starts no search either.
            Locator.Search.Query = " ";
            Type("run Search.QueryTextBoxKeyDownCommand Enter");
            Assert.False(Locator.Main.IsBusy);
            // The text edited without Enter: the next page is still the listed query's.
            Type("set Search.Query funny dogs", "run Search.QueryForNextResultsCommand");
            // The next page adds twenty items after the first twenty, titled from the listed
            // query: item 20 is video 21.
            RunUntil(() => Locator.Search.Results.Count == 40);

            Assert.Equal("cats & dogs #1 - video 1", Locator.Search.Results[0].Title);
            Assert.Equal("cats & dogs #1 - video 21", Locator.Search.Results[20].Title);
        }

        [Fact]
        public void TheAnswersOfASearchThatANewSearchOrAModeSwitchReplacedAddNothing()
        {
            Start();
            // Holds every query named slow until the event is set, up to 20 seconds; other queries
            // go straight to the real service.
            var slow = new ManualResetEventSlim();
            int answered = 0;
            ServicesFixture.WhileReplaced("gdata.youtube.com", server => request =>
                {
                    if (request.Query("q") != "slow")
                    {
                        return server(request);
                    }
                    slow.Wait(TimeSpan.FromSeconds(20));
                    var response = server(request);
                    Interlocked.Increment(ref answered);
                    return response;
                }, () =>
                {
                    // The first slow search is replaced by a new search, and the second by
                    // switching to audio mode; neither leaves the app busy.
                    Type("set Search.Query slow", "run Search.QueryTextBoxKeyDownCommand Enter");
                    Search("fast");
                    Type("set Search.Query slow", "run Search.QueryTextBoxKeyDownCommand Enter", "set Search.IsAudioMode true");
                    Assert.False(Locator.Main.IsBusy);
                    slow.Set();
                    // Both held answers must arrive. A further second of UI pumping then gives any
                    // late result handler time to run before the results are checked empty.
                    RunUntil(() => answered == 2);
                    Deployment.Current.Dispatcher.RunUntil(() => false, TimeSpan.FromSeconds(1));
                });

            Assert.Empty(Locator.Search.Results);
        }

        [Fact]
        public void OnGsmPagesAreTenAndTheSearchButtonSearchesWhileTheBoxHasFocus()
        {
            // On GSM a page is ten results.
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.MobileBroadbandGsm;
            Start();

            // Expanding the box while it has focus runs the search; after focus is lost, the next
            // page adds another ten.
            Type("run Search.SearchBoxGotFocusCommand", "set Search.Query funny cats", "run Search.ExpandSearchBoxCommand");
            RunUntil(() => Locator.Search.Results.Count == 10);
            Type("run Search.SearchBoxLostFocusCommand", "run Search.QueryForNextResultsCommand");
            RunUntil(() => Locator.Search.Results.Count == 20);
        }

        [Fact]
        public void AudioSearchSignsInOnceThenReplaysWithTheTokenKeepsItsModeAndSwitchingClears()
        {
            Start();
            Type("set Search.IsAudioMode true");
            // The restart proves audio mode is kept across runs.
            Restart();

            // What nothing holds is collected while the user signs in.
            ServicesFixture.WhileReplaced("oauth.vk.com", server => request =>
                {
                    GC.Collect();
                    return server(request);
                }, () => Search("cats"));
            RunUntil(() => Phone.Page is MainPage && Locator.Search.Results.Count > 0);

            // The sign-in page is shown once, the mode survives, a token is saved, and leaving
            // audio mode clears the results.
            Assert.Equal(1, CountShown("navigate: /MediaDownloader;component/Pages/VKAuthPage.xaml"));
            Assert.True(Locator.Search.IsAudioMode);
            Assert.NotNull(IsolatedStorageSettings.ApplicationSettings.GetOrDefault<string>("VKAccessToken"));
            Type("set Search.IsAudioMode false");
            Assert.Empty(Locator.Search.Results);
        }

        [Fact]
        public void LeavingTheSignInPageShowsNothingAndRegisteringComesBackToSignIn()
        {
            Start();
            // The sign-in form waits for the user.
            int forms = 0;
            // Answers every sign-in request with an empty form that never completes, counting how
            // often the form was asked for.
            ServicesFixture.WhileReplaced("oauth.vk.com", server => request =>
                {
                    forms++;
                    return ServiceResponse.Html("<html><body><form></form></body></html>");
                }, () =>
                {
                    SearchAudioPage();
                    RunUntil(() => forms == 1);
                    // Back returns to the main page with nothing busy; searching again asks for
                    // the form a second time.
                    Type("back");
                    RunUntil(() => Phone.Page is MainPage && !Locator.Main.IsBusy);
                    SearchAudioPage();
                    RunUntil(() => forms == 2);
                });

            // With the real service back in place, the register button must lead to results, and
            // no message may have been shown at any point.
            Type("click RegisterAtVKButton");
            RunUntil(() => Phone.Page is MainPage && Locator.Search.Results.Count > 0);

            Assert.Equal(0, CountShown("message:"));
        }

        private static void SearchAudioPage()
        {
            Type("set Search.IsAudioMode true", "set Search.Query cats", "run Search.QueryTextBoxKeyDownCommand Enter");
            RunUntil(() => Phone.Page is VKAuthPage);
        }

        [Fact]
        public void ACriticalErrorOffersAReportAndTheSameQueryCanBeTriedAgain()
        {
            Start();
            // Answers the error dialog with Send report, which leads to the email check below.
            Host.Answers.Enqueue("Send report");

            ServicesFixture.WhileReplaced("gdata.youtube.com", server => request =>
                {
                    var response = server(request);
                    // Halving the body leaves a truncated feed, which must end in a critical
                    // error.
                    response.Body = response.Body.Take(response.Body.Length / 2).ToArray();
                    return response;
                }, () => Search("funny cats"));
            RunUntil(() => CountShown("email: To=") == 1);
            // The same query runs again against the real service and fills a page.
            Search("funny cats");
            RunUntil(() => Locator.Search.Results.Count == 20);

            // The report carries the query, the feed length and the connection type.
            Assert.Equal(1, CountShown("SearchQuery:   funny cats\\nFeedContentLength:"));
            Assert.Equal(1, CountShown("ConnectionType:   Wireless80211"));
        }

        [Fact]
        public void ANonCriticalErrorShowsItsMessage()
        {
            Start();

            // With the services stopped, the search must fail with the network-error text after
            // SearchFailed, shown once.
            _services.WhileStopped(() => Search("funny cats"));

            RunUntil(() => CountShown("message: " + Localization.Strings.SearchFailed + ": " + Localization.Strings.NetworkErrorCheckInternetConnection) == 1);
        }

        [Fact]
        public void ListeningPlaysTheResultsAsThePlaylistAndTheMarkFollowsThePlayer()
        {
            Start();
            SearchAudio("cats");

            bool buffering = false;
            // Set only when the first result raises IsBuffering while it is both playing and
            // buffering, so a buffering state must be seen at least once.
            Audio(0).PropertyChanged += (sender, e) => buffering |= e.PropertyName == "IsBuffering" && Audio(0).IsPlaying && Audio(0).IsBuffering;
            Type("run Search.ListenAudioOnlineCommand Search.Results[0]");
            RunUntil(() => buffering);
            // Then playback must leave buffering and reach position 1 or beyond.
            RunUntil(() => !Audio(0).IsBuffering && Audio(0).TrackPosition >= 1);
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(storage.OpenFile(@"Data\Playlist.json", FileMode.Open)))
            {
                // The saved playlist must include every result URL.
                string playlist = reader.ReadToEnd();
                Assert.All(Locator.Search.Results, result => Assert.Contains(result.Url, playlist));
            }

            // Each volume key must move the player to a different track, and the marked result
            // must follow it.
            foreach (string button in new[] { "next", "previous" })
            {
                string before = BackgroundAudioPlayer.Instance.Track.Source.OriginalString;
                Type("volume " + button);
                RunUntil(() => IsMarked(BackgroundAudioPlayer.Instance.Track) && BackgroundAudioPlayer.Instance.Track.Source.OriginalString != before);
            }
            // Closed so the player does not keep playing into the next test.
            BackgroundAudioPlayer.Instance.Close();
        }

        /// <summary>The player's track is the one result marked playing.</summary>
        private static bool IsMarked(Microsoft.Phone.BackgroundAudio.AudioTrack track)
        {
            // SequenceEqual against one URL requires exactly one result marked playing, and it
            // must be the player's track; a null track fails.
            return track != null && Locator.Search.Results.Cast<AudioSearchResult>().Where(r => r.IsPlaying).Select(r => r.Url).SequenceEqual(new[] { track.Source.OriginalString });
        }

        [Fact]
        public void WatchingOpensTheStreamPickedForTheConnectionOrSaysThereIsNone()
        {
            // On GSM the stream picked must carry itag=36 in its URL.
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.MobileBroadbandGsm;
            Start();
            Search("funny cats");
            RunUntil(() => Locator.Search.Results.Count > 0);

            Type("run Search.WatchFoundVideoOnlineCommand Search.Results[0]");
            RunUntil(() => CountShown("media player: Media=http://www.youtube.com/videoplayback?id=") == 1);
            Assert.Equal(1, CountShown("&itag=36"));

            // The second is live: DASH streams only.
            Search("live match");
            // The live result offers no playable stream, so a toast appears and the player is not
            // opened a second time.
            Type("run Search.WatchFoundVideoOnlineCommand Search.Results[1]");
            RunUntil(() => CountShown("toast: " + Localization.Strings.NoSuitableStreamsForPlaying) == 1);
            Assert.Equal(1, CountShown("media player:"));
        }

        [Fact]
        public void DownloadedResultsGoThroughActivityToDownloaded()
        {
            Start();
            Search("funny cats");
            RunUntil(() => Locator.Search.Results.Count > 0);
            // One video result is downloaded as video and another as YouTube audio; both enter
            // Activity at once.
            Type("run Search.DownloadResultCommand Search.Results[0]", "run Search.DownloadYouTubeAudioCommand Search.Results[1]");
            Assert.Equal(2, Locator.Activity.Downloads.Count);
            SearchAudio("cats & dogs");
            // A direct audio result from the audio search is the third download.
            Type("run Search.DownloadResultCommand Search.Results[0]");

            Assert.Equal("Song 1 of cats & dogs", Locator.Activity.Downloads.Last().MediaTitle);
            RunUntil(() => Locator.Downloaded.Downloads.Count == 3 && Locator.Activity.Downloads.Count == 0);
            // Sorted by provider type name, the list holds one download from each provider.
            Assert.Equal(new[] { typeof(DirectAudioDownloadProvider), typeof(YouTubeAudioDownloadProvider), typeof(YouTubeDownloadProvider) },
                         Locator.Downloaded.Downloads.Select(d => d.ProviderType).OrderBy(type => type.Name));
            var song = Locator.Downloaded.Downloads.OfType<FinishedAudioDownloadViewModel>().Single(d => d.ProviderType == typeof(DirectAudioDownloadProvider));
            // The direct song takes the query as its artist and its result title as its title.
            Assert.Equal("cats & dogs", song.Artist);
            Assert.Equal("Song 1 of cats & dogs", song.Title);
        }
    }
}
