// Stand-in for mp3skull.com: the search page (search.php?q=) with one song_html block per song found,
// made from the query, and the songs' files.
using System.Net;
using System.Text;

namespace Services
{
    internal static class Mp3SkullServer
    {
        internal static void Register()
        {
            ServicesProxy.Register("mp3skull.com", Serve);
        }

        private static ServiceResponse Serve(ServiceRequest request)
        {
            if (request.Url.AbsolutePath != "/search.php")
            {
                return MediaServer.Serve(request);
            }

            // Each query finds between 5 and 24 songs, all on one page.
            var query = (request.Query("q") ?? string.Empty).Trim();
            var songs = query.Length == 0 ? 0 : 5 + MediaServer.Number(query) % 20;
            var page = new StringBuilder("<html><head><title>" + WebUtility.HtmlEncode(query) + " MP3 Download</title></head><body>\n<div id=\"content\">\n");
            for (var song = 1; song <= songs; song++)
            {
                var number = MediaServer.Number(query + "/" + song);
                var url = "http://mp3skull.com/mp3/" + MediaServer.Id(query + "/" + song, 10) + ".mp3";
                page.Append("<div id=\"song_html\" class=\"show" + (song % 2 + 1) + "\">\n")
                    .Append("\t<div class=\"left\">\n\t\t" + (128 + number % 3 * 64) + " kbps<br />" + (number % 8) + ":" + (number % 60).ToString("00") + "<br />" + (2 + number % 9) + "." + number % 10 + " mb</div>\n")
                    .Append("\t<div id=\"right_song\">\n")
                    .Append("\t\t<div style=\"font-size:15px;\"><b>" + WebUtility.HtmlEncode(query) + " (" + song + ") mp3</b></div>\n")
                    .Append("\t\t<div style=\"clear:both;\"></div>\n")
                    .Append("\t\t<div style=\"float:left;\">\n")
                    .Append("\t\t\t<div style=\"float:left; height:27px; font-size:13px; padding-top:2px;\">\n")
                    .Append("\t\t\t\t<div style=\"float:left;\"><a href=\"" + url + "\" rel=\"nofollow\" target=\"_blank\">Download</a></div>\n")
                    .Append("\t\t\t\t<div style=\"margin-left:8px; float:left;\"><a href=\"#\" onclick=\"return playmp3('" + url + "');\">Play</a></div>\n")
                    .Append("\t\t\t\t<div style=\"margin-left:8px; float:left;\"><a href=\"#\" onclick=\"return embed('" + url + "');\">Embed</a></div>\n")
                    .Append("\t\t\t\t<div style=\"margin-left:8px; float:left;\"><a href=\"#\" onclick=\"return ringtone('" + url + "');\">Ringtone</a></div>\n")
                    .Append("\t\t\t\t<div style=\"clear:both;\"></div>\n")
                    .Append("\t\t\t</div>\n")
                    .Append("\t\t\t<div id=\"player" + song + "\"></div>\n")
                    .Append("\t\t</div>\n")
                    .Append("\t\t<div style=\"clear:both;\"></div>\n")
                    .Append("\t</div>\n")
                    .Append("\t<div style=\"clear:both;\"></div>\n")
                    .Append("</div>\n");
            }
            return ServiceResponse.Html(page.Append("</div>\n</body></html>").ToString());
        }
    }
}
