/*
 * Answers every query with the same fixed list of eighteen audio results. QuerySearch calls
 * ParseSearchResult directly, which raises SearchCompleted before QuerySearch returns, so
 * listeners run on the caller's thread and no network request is made. No SearchError is ever
 * raised here. Each call builds new result objects, so playback flags set on one batch do not
 * carry over into the next.
 */
using System.Collections.Generic;

namespace MediaDownloader.Search
{
    /// <summary>
    /// FOR DEBUG ONLY Search engine that returns a fixed list of MP3 files.
    /// </summary>
    public sealed class FakeMp3Search : BaseSearch
    {
        /// <summary>
        /// The query, startIndex and maxResults are ignored: a blank query or a limit of zero still
        /// yields all eighteen entries, unlike the providers that throw on a blank query.
        /// </summary>
        public override void QuerySearch(string query, uint startIndex, uint maxResults)
        {
            // null takes the place of a raw reply, which ParseSearchResult never reads.
            ParseSearchResult(null);
        }

        protected override void ParseSearchResult(string result)
        {
            // Listeners receive the entries in list order. Artist, Description and Size keep their
            // defaults (null, null and 0), so any artist name appears only inside Title.
            RaiseSearchCompleted(
                new List<SearchResult>
                    {
                        new AudioSearchResult
                            {
                                // Duration is in seconds, so 249 reads as 4:09 and 501 as 8:21.
                                // Every entry sets a nonzero value, so DurationPresented is true
                                // for all of them. The Urls differ only in the file number from 1
                                // to 18, so AudioSearchResultComparer would keep all eighteen.
                                Url = @"http://203.0.113.10/mp3/1.mp3",
                                Title = "The Game - Put You On The Game",
                                Duration = 249
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/2.mp3",
                                Title = "The Game, 50 Cent - Hate It Or Love It",
                                Duration = 208
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/3.mp3",
                                Title = "Scorpions - Wind Of Change",
                                Duration = 284
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/4.mp3",
                                Title = "Scorpions - Send Me An Angel",
                                Duration = 268
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/5.mp3",
                                Title = "Tiesto - Elements Of Life",
                                Duration = 501
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/6.mp3",
                                Title = "Tiesto - Just Be",
                                Duration = 188
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/7.mp3",
                                Title = "Tiësto - Adagio For Strings",
                                Duration = 206
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/8.mp3",
                                Title = "Metallica - Ride the Lightning",
                                Duration = 396
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/9.mp3",
                                Title = "Metallica - Fight Fire With Fire (Album Version)",
                                Duration = 287
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/10.mp3",
                                Title = "Reflekt - Need to feel loved (Adam K & Soha Vocal Mix)",
                                Duration = 374
                            },
                            new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/11.mp3",
                                Title = "Linkin Park - Session",
                                Duration = 144
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/12.mp3",
                                Title = "Furious Angels - Rob Dougan",
                                Duration = 331
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/13.mp3",
                                Title = "Van Halen - Jump",
                                Duration = 242
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/14.mp3",
                                Title = "AC/DC - Stiff Upper Lip",
                                Duration = 214
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/15.mp3",
                                Title = "Enigma - I Love You... I'll Kill You",
                                Duration = 532
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/16.mp3",
                                Title = "Enigma - Sadeness [HQ]",
                                Duration = 253
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/17.mp3",
                                Title = "Enigma - Callas Went Away",
                                Duration = 268
                            },
                        new AudioSearchResult
                            {
                                Url = @"http://203.0.113.10/mp3/18.mp3",
                                Title = "Enigma - Rivers of Belief [HQ]",
                                Duration = 267
                            }
                    });
        }
    }
}
