// Stand-in for YouTube's GData search feed (gdata.youtube.com/feeds/api/videos, v=2): an Atom feed
// whose entries are made from the query and their position.
using System.Xml.Linq;

namespace Services
{
    internal static class YouTubeServer
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace Media = "http://search.yahoo.com/mrss/";
        private static readonly XNamespace OpenSearch = "http://a9.com/-/spec/opensearch/1.1/";
        private static readonly XNamespace Yt = "http://gdata.youtube.com/schemas/2007";

        internal static void Register()
        {
            ServicesProxy.Register("gdata.youtube.com", Search);
        }

        /// <summary>
        /// q, start-index (from 1) and max-results (up to 50) as GData reads them.
        /// </summary>
        private static ServiceResponse Search(ServiceRequest request)
        {
            if (request.Url.AbsolutePath != "/feeds/api/videos")
            {
                return ServiceResponse.Text("Not found", status: 404);
            }

            // Only q, start-index and max-results are read here. GData also honours parameters
            // such as orderby and alt (alt=json gives JSON), which this stub ignores, so it always
            // answers with Atom in the same order.
            var query = request.Query("q") ?? string.Empty;
            int startIndex, maxResults;
            if (!int.TryParse(request.Query("start-index") ?? "1", out startIndex) || startIndex < 1)
            {
                return Error("Invalid value for start-index parameter: " + request.Query("start-index"));
            }
            if (!int.TryParse(request.Query("max-results") ?? "25", out maxResults) || maxResults < 0 || maxResults > 50)
            {
                return Error("Invalid value for max-results parameter: " + request.Query("max-results"));
            }

            // Each query finds between 40 and 539 videos.
            var total = query.Trim().Length == 0 ? 0 : 40 + MediaServer.Number(query) % 500;
            var feed = new XElement(Atom + "feed",
                                    new XAttribute(XNamespace.Xmlns + "media", Media),
                                    new XAttribute(XNamespace.Xmlns + "openSearch", OpenSearch),
                                    new XAttribute(XNamespace.Xmlns + "yt", Yt),
                                    new XElement(Atom + "title", "YouTube Videos matching query: " + query),
                                    new XElement(OpenSearch + "totalResults", total),
                                    new XElement(OpenSearch + "startIndex", startIndex),
                                    new XElement(OpenSearch + "itemsPerPage", maxResults));
            for (var position = startIndex; position < startIndex + maxResults && position <= total; position++)
            {
                feed.Add(Entry(query, position));
            }
            return ServiceResponse.Text(new XDocument(feed).ToString(), "application/atom+xml; charset=UTF-8");
        }

        private static XElement Entry(string query, int position)
        {
            // Entries carry only an id, a title and a media group. The real GData feed entries
            // also carry elements such as links, authors and publication times, which clients find
            // missing here.
            var videoId = MediaServer.Id(query + "/" + position, 11);
            var number = MediaServer.Number(videoId);
            var title = query + " - video " + position;
            var entry = new XElement(Atom + "entry",
                                     new XElement(Atom + "id", "tag:youtube.com,2008:video:" + videoId),
                                     new XElement(Atom + "title", title),
                                     new XElement(Media + "group",
                                                  new XElement(Media + "description", new XAttribute("type", "plain"), "Video " + position + " found for \"" + query + "\"."),
                                                  new XElement(Media + "player", new XAttribute("url", "http://www.youtube.com/watch?v=" + videoId + "&feature=youtube_gdata_player")),
                                                  Thumbnail(videoId, "default", 120, 90),
                                                  Thumbnail(videoId, "mqdefault", 320, 180),
                                                  Thumbnail(videoId, "hqdefault", 480, 360),
                                                  new XElement(Media + "title", new XAttribute("type", "plain"), title),
                                                  new XElement(Yt + "duration", new XAttribute("seconds", 30 + number % 900)),
                                                  new XElement(Yt + "videoid", videoId)));
            // Every third video has an HD version.
            if (number % 3 == 0)
            {
                entry.Add(new XElement(Yt + "hd"));
            }
            return entry;
        }

        private static XElement Thumbnail(string videoId, string name, int width, int height)
        {
            return new XElement(Media + "thumbnail",
                                new XAttribute("url", "http://i.ytimg.com/vi/" + videoId + "/" + name + ".jpg"),
                                new XAttribute("height", height), new XAttribute("width", width), new XAttribute(Yt + "name", name));
        }

        private static ServiceResponse Error(string message)
        {
            return ServiceResponse.Xml("<errors xmlns='http://schemas.google.com/g/2005'><error><domain>GData</domain><code>InvalidRequestUriException</code><internalReason>"
                                       + System.Security.SecurityElement.Escape(message) + "</internalReason></error></errors>", 400);
        }
    }
}
