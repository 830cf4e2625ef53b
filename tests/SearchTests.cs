/*
 * Unit-level checks on the search classes against the shared services fixture. The Search helper
 * subscribes to completion and error, calls QuerySearch and pumps until one of them fires. VK
 * tests seed a token and an expiry date in application settings to force renewal, rejection or a
 * VK error. Dispose resets the Messenger so registrations do not carry over.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using MediaDownloader.Search;
using Xunit;

namespace MediaDownloader.Tests
{
    public class SearchTests : PhoneTest, IClassFixture<ServicesFixture>
    {
        /// <summary>
        /// The fixture is taken only so xUnit shares the services across the class.
        /// </summary>
        public SearchTests(ServicesFixture services)
        {
        }

        public override void Dispose()
        {
            Messenger.Reset();
            base.Dispose();
        }

        private sealed class Outcome
        {
            /// <summary>
            /// Volatile so RunUntil's polling sees values written by the search callbacks.
            /// </summary>
            public volatile List<SearchResult> Results;
            public volatile MediaDownloaderSearchException Error;
        }

        private static Outcome Search(BaseSearch search, string query, uint startIndex, uint maxResults)
        {
            var outcome = new Outcome();
            search.SearchCompleted += (sender, results) => outcome.Results = results.ToList();
            search.SearchError += (sender, error) => outcome.Error = error;
            search.QuerySearch(query, startIndex, maxResults);
            // Ends on whichever arrives first; the other field stays null.
            RunUntil(() => outcome.Results != null || outcome.Error != null);
            return outcome;
        }

        /// <summary>A token VK no longer takes: expired, or (with a future date) unknown to it.</summary>
        private static void SetVKToken(string token, DateTime expiryDate)
        {
            IsolatedStorageSettings.ApplicationSettings["VKAccessToken"] = token;
            IsolatedStorageSettings.ApplicationSettings["VKAccessTokenExpiryDate"] = expiryDate;
        }

        [Fact]
        public void YouTubeSearch_BlankQueryOrZeroIndexOrCount_Throws()
        {
            // A blank query, a zero start index or a zero count each throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new YouTubeSearch().QuerySearch(" ", 1, 10));
            Assert.Throws<ArgumentException>(() => new YouTubeSearch().QuerySearch("cats", 0, 10));
            Assert.Throws<ArgumentException>(() => new YouTubeSearch().QuerySearch("cats", 1, 0));
        }

        [Fact]
        public void VKAudioSearch_ExpiredToken_IsRenewedAndTheFirstPageFound()
        {
            // A 70-character query: the artist keeps the first 64 characters and adds ..., giving
            // 67, and each title is 67 long as well.
            var query = new string('x', 70);
            SetVKToken("old", DateTime.Now.AddDays(-1));

            var results = Search(new VKAudioSearch(), query, 1, 10).Results.Cast<AudioSearchResult>().ToList();

            Assert.NotEqual("old", IsolatedStorageSettings.ApplicationSettings["VKAccessToken"]);
            Assert.True((DateTime)IsolatedStorageSettings.ApplicationSettings["VKAccessTokenExpiryDate"] > DateTime.Now);
            // Ten listed, two of them files listed just before them.
            Assert.Equal(8, results.Count);
            // The eight kept results have distinct URLs.
            Assert.Equal(8, results.Select(r => r.Url).Distinct().Count());
            Assert.StartsWith("Song 1 of x", results[0].Title);
            Assert.All(results, r =>
                {
                    Assert.Equal(query.Substring(0, 64) + "...", r.Artist);
                    Assert.Equal(67, r.Title.Length);
                });
        }

        [Fact]
        public void VKAudioSearch_RejectedToken_IsRenewed()
        {
            // The date is in the future, so only the service's rejection can trigger renewal.
            SetVKToken("unknown", DateTime.Now.AddDays(1));

            var outcome = Search(new VKAudioSearch(), "cats", 1, 10);

            Assert.NotEmpty(outcome.Results);
            Assert.NotEqual("unknown", IsolatedStorageSettings.ApplicationSettings["VKAccessToken"]);
        }

        [Fact]
        public void VKAudioSearch_SignInAskedAgainAfterACancel_HearsItsReply()
        {
            var search = new VKAudioSearch();
            int errors = 0;
            search.SearchError += (sender, error) => errors++;

            // Runs twice in a row. An empty VKAuthDetails stands for leaving the sign-in page and
            // must raise exactly one error each time, so the second request still hears its reply
            // after the first was cancelled.
            for (int time = 1; time <= 2; time++)
            {
                search.QuerySearch("cats", 1, 10);
                // The user leaves the sign-in page.
                Messenger.Default.Send(new VKAuthDetails());
                Assert.Equal(time, errors);
            }
        }

        [Fact]
        public void VKAudioSearch_OtherError_ReportsVKMessage()
        {
            SetVKToken("old", DateTime.Now.AddDays(-1));

            // A count of 301 is refused by VK; the error is critical and carries VK's message.
            var outcome = Search(new VKAudioSearch(), "cats", 1, 301);

            Assert.True(outcome.Error.IsCritical);
            Assert.StartsWith("One of the parameters specified was missing or invalid: count", outcome.Error.Message);
        }

        [Fact]
        public void Mp3SkullSearch_FindsTitlesAndLinks()
        {
            var results = Search(new Mp3SkullSearch(), "hello c++ #1", 1, 10).Results;

            Assert.NotEmpty(results);
            Assert.All(results, r =>
                {
                    // Each title is the query with a number in parentheses, and each URL is an
                    // .mp3 link.
                    Assert.Matches(@"^hello c\+\+ #1 \(\d+\)$", r.Title);
                    Assert.Matches(@"^http://mp3skull\.com/.+\.mp3$", r.Url);
                });
        }

        [Fact]
        public void AudioSearchEngine_PassesOnFakeMp3List()
        {
            var engine = new AudioSearchEngine();
            object sender = null;
            List<SearchResult> results = null;
            engine.SearchCompleted += (s, r) =>
                {
                    sender = s;
                    results = r.ToList();
                };

            // No wait is needed: the engine completes during the call, passing itself as sender
            // along with eighteen results.
            engine.QuerySearch("anything", 1, 10);

            Assert.Same(engine, sender);
            Assert.Equal(18, results.Count);
            Assert.Equal("http://203.0.113.10/mp3/1.mp3", results[0].Url);
        }
    }
}
