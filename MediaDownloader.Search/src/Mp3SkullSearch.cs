/*
 * Scrapes an HTML page of search hits. QuerySearch builds the request URL and hands
 * ParseSearchResult to the HTTP helper as the callback. The callback cuts each song block out with
 * regular expressions and raises SearchCompleted with title and URL pairs. An empty reply becomes
 * a non-critical network error.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using MediaDownloader.Debug;
using MediaDownloader.Http;
using MediaDownloader.Localization;

namespace MediaDownloader.Search
{
    /// <summary>
    /// Search engine to help find the right path to MP3 file.
    /// Used with http://mp3skull.com/
    /// </summary>
    public sealed class Mp3SkullSearch : BaseSearch
    {
        private const string Mp3SkullQueryUrlFormat = "http://mp3skull.com/search.php?q={0}";
        /// <summary>
        /// A song block starts at the div whose id is song_html and runs across a fixed sequence of
        /// closing div tags. The lazy groups stop each capture at the nearest closing div.
        /// </summary>
        private const string SongEntryRegexPattern = @"<div\s+id=""song_html""[^>]*>(.*?)<\/div>[^>]*>(.*?)<\/div>[^>]*>(.*?)<\/div>[^>]*>(.*?)<\/div>[^>]*>(.*?)<\/div>[^>]*>(.*?)<\/div>[^>]*>(.*?)<\/div>[^>]*>(.*?)<\/div>[^>]*>(.*?)<\/div>[^>]*>(.*?)<\/div>[^>]*>(.*?)<\/div>[^>]*>";
        private const string SongTitleRegexPattern = @"<b>(.*?)<\/b>";
        private const string SongUrlRegexPattern = @"<a\s+href=""(.*?)""[^>]*>Download<\/a>";

        public override void QuerySearch(string query, uint startIndex, uint maxResults)
        {
            Log.Trace("CALL Mp3SkullSearch.QuerySearch(string, uint, uint)");

            if (string.IsNullOrWhiteSpace(query))
            {
                throw new ArgumentException("Not null, not empty, not white space", "query");
            }

            // Query keeps the raw text for error reports, and only the local copy is URL-encoded,
            // so "a b" is sent as "a+b".
            Query = query;
            query = WebUtility.UrlEncode(query);
            var requestUrl = string.Format(Mp3SkullQueryUrlFormat, query, startIndex, maxResults);
            HttpUtil.Instance.GetData(requestUrl, ParseSearchResult);
        }

        protected override void ParseSearchResult(string result)
        {
            Log.Trace("CALL Mp3SkullSearch.ParseSearchResult(string)");

            if (string.IsNullOrEmpty(result))
            {
                RaiseSearchError(new MediaDownloaderSearchException(Strings.NetworkErrorCheckInternetConnection, Query, result, false));
                return;
            }

            // Singleline lets the dot cross newlines, so blocks that span several lines of markup
            // still match.
            var songMatches = Regex.Matches(result, SongEntryRegexPattern, RegexOptions.Singleline);
            var results = new List<SearchResult>(songMatches.Count);

            foreach (Match song in songMatches)
            {
                var title = Regex.Match(song.Value, SongTitleRegexPattern, RegexOptions.Singleline).Groups[1].Value;
                // If the bold title or the Download link is missing, Groups[1].Value is an empty
                // string, so the entry is still added with an empty field.
                var url = Regex.Match(song.Value, SongUrlRegexPattern, RegexOptions.Singleline).Groups[1].Value;

                // Clean title ending: a trailing " mp3" and spaces
                title = Regex.Replace(title, @"(\s+mp3)?\s*$", string.Empty);

                // The cleanup above turns "Song Name mp3  " into "Song Name". Duration stays 0, so
                // DurationPresented is false for these results.
                results.Add(new AudioSearchResult { Title = title, Url = url });
            }

            RaiseSearchCompleted(results);
        }
    }
}
