/*
 * Builds a GData v2 video search URL from the query and one-based paging, fetches it
 * asynchronously through HttpUtil, and receives the reply in ParseSearchResult, which maps each
 * Atom entry to a VideoSearchResult. The unencoded query is kept in Query so that error reports
 * can name it. An empty reply is raised as a non-critical network error, and a reply that fails to
 * load as XML is raised as an error with the exception message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using MediaDownloader.Debug;
using MediaDownloader.Http;
using MediaDownloader.Localization;

namespace MediaDownloader.Search
{
    /// <summary>
    /// GData
    /// http://gdata.youtube.com/feeds/api/videos/LC6tCVwdwbc?v=2
    /// 
    /// Live
    /// http://gdata.youtube.com/feeds/api/videos/enIeo-nGPAE?v=2
    /// </summary>
    public sealed class YouTubeSearch : BaseSearch
    {
        // Format {0} - query, {1} - start-index, {2} - max-results
        private const string GdataYoutubeQueryUrlFormat = @"http://gdata.youtube.com/feeds/api/videos?q={0}&start-index={1}&max-results={2}&v=2";

        /// <summary>
        /// Atom, Media RSS and YouTube namespaces must match the feed exactly or the element
        /// lookups below return null.
        /// </summary>
        private readonly XNamespace _xmlns = "http://www.w3.org/2005/Atom";
        private readonly XNamespace _media = "http://search.yahoo.com/mrss/";
        private readonly XNamespace _yt = "http://gdata.youtube.com/schemas/2007";


        public override void QuerySearch(string query, uint startIndex, uint maxResults)
        {
            Log.Trace("CALL YouTubeSearch.QuerySearch(string, uint, uint)");

            if (string.IsNullOrWhiteSpace(query))
            {
                throw new ArgumentException("Not null, not empty, not white space", "query");
            }

            if (startIndex == 0)
            {
                throw new ArgumentException("1 is min value", "startIndex");
            }

            if (maxResults == 0)
            {
                throw new ArgumentException("1 is min value", "maxResults");
            }

            // Stored before encoding, so errors show the text as typed.
            Query = query;
            // Spaces become plus signs; for example "a b" with startIndex 1 and maxResults 10
            // gives q=a+b&start-index=1&max-results=10&v=2.
            query = WebUtility.UrlEncode(query);
            // The index is one-based, which is why startIndex zero is rejected above.
            var requestUrl = string.Format(GdataYoutubeQueryUrlFormat, query, startIndex, maxResults);
            // The call returns before any result arrives; ParseSearchResult runs later with the
            // reply.
            HttpUtil.Instance.GetData(requestUrl, ParseSearchResult);
        }

        protected override void ParseSearchResult(string result)
        {
            Log.Trace("CALL YouTubeSearch.ParseSearchResult(string)");

            if (string.IsNullOrEmpty(result))
            {
                // The false flag marks this error as non-critical.
                RaiseSearchError(new MediaDownloaderSearchException(Strings.NetworkErrorCheckInternetConnection, Query, result, false));
                return;
            }

            try
            {
                var youtubeFeed = XDocument.Load(new StringReader(result));

                // The query is lazy, so entries are parsed when subscribers enumerate the results,
                // outside this try block.
                var results = from entry in youtubeFeed.Root.Elements(_xmlns + "entry")
                              let grp = entry.Element(_media + "group")
                              select new VideoSearchResult
                              {
                                  // A missing title or description becomes null. A missing player,
                                  // duration or group throws, and so does a group with no
                                  // mqdefault thumbnail, because First finds nothing.
                                  Title = (string)grp.Element(_media + "title"),
                                  Description = (string)grp.Element(_media + "description"),
                                  Url = (string)grp.Element(_media + "player").Attribute("url"),
                                  Thumbnail = grp.Elements(_media + "thumbnail").Where(thumbnail => (string)thumbnail.Attribute(_yt + "name") == "mqdefault")
                                                                                .Select(thumbnail => (string)thumbnail.Attribute("url")).First(),
                                  Duration = (uint)grp.Element(_yt + "duration").Attribute("seconds"),
                                  HasHD = entry.Element(_yt + "hd") != null
                              };

                // Cast is lazy as well, so nothing is read until a subscriber enumerates.
                RaiseSearchCompleted(results.Cast<SearchResult>());
            }
            catch (Exception e)
            {
                // Malformed XML is caught here and raised without the non-critical flag.
                RaiseSearchError(new MediaDownloaderSearchException(e.Message, Query, result));
            }
        }
    }
}
