/*
 * Turns a watch URL into downloadable links. VideoIdPattern cuts out the 11-character id, the info
 * answer is fetched through GetString, ParseQuery splits it into fields, and ParseStreams makes
 * one VideoLink per stream entry. Request errors, a status other than "ok", and the service's
 * reason all go back in MediaInfo.Exception rather than being thrown. ChooseLink then picks among
 * the combined and DASH streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MediaDownloader.Downloader.Types;

namespace MediaDownloader.Downloader.Providers
{
    /// <summary>
    /// YouTube videos: watch links of the desktop site, and the mobile site's and youtu.be links,
    /// which are rewritten into the desktop form. The video info answer is url-encoded: status,
    /// title, and the stream maps url_encoded_fmt_stream_map (picture and sound together) and
    /// adaptive_fmts (DASH: picture or sound only), each a comma-separated list of url-encoded
    /// entries with url, itag, type and quality.
    /// </summary>
    public class YouTubeDownloadProvider : DownloadProvider
    {
        private const string VideoInfoUrlFormat = "http://www.youtube.com/get_video_info?video_id={0}";
        private const string DesktopUrlFormat = "http://www.youtube.com/watch?v={0}";
        private const string VideoIdPattern = @"(?:[?&]v=|youtu\.be/)([\w-]{11})";

        /// <summary>
        /// Quality names of the stream maps and their VideoStreamQuality.
        /// </summary>
        private static readonly Dictionary<string, int> Qualities = new Dictionary<string, int>
            {
                { "small", 50 },
                { "medium", 100 },
                { "hd720", 1000 },
                { "hd1080", 2000 }
            };

        /// <summary>
        /// Types with a known extension. Any other type uses the text after '/', e.g. "video/webm"
        /// gives "webm".
        /// </summary>
        private static readonly Dictionary<string, string> Formats = new Dictionary<string, string>
            {
                { "video/mp4", "mp4" },
                { "video/3gpp", "3gp" },
                { "audio/mp4", "m4a" }
            };

        public override string UrlPattern
        {
            // This matches from the start only, and v may follow other parameters, as in
            // watch?feature=x&v=<id>.
            get { return @"^https?://(www\.)?youtube\.com/watch\?(\S*&)?v=[\w-]{11}"; }
        }

        public override string MobileUrlPattern
        {
            get { return @"^https?://(m\.youtube\.com/watch\?(\S*&)?v=|youtu\.be/)[\w-]{11}"; }
        }

        public override string TransformMobileUrlIntoDesktop(string url)
        {
            return string.Format(DesktopUrlFormat, Regex.Match(url, VideoIdPattern).Groups[1].Value);
        }

        public override void ReceiveMediaInfo(string url, Action<MediaInfo> callback)
        {
            // Only the video id taken from the URL is used; any other parameters are dropped.
            GetString(string.Format(VideoInfoUrlFormat, Regex.Match(url, VideoIdPattern).Groups[1].Value), (data, error) =>
            {
                var mediaInfo = new MediaInfo { Exception = error };
                if (error == null)
                {
                    var info = ParseQuery(data);
                    // Any status other than "ok" fails. The answer's reason, when it gives one,
                    // becomes the message.
                    if (info.GetValueOrDefault("status") != "ok")
                    {
                        mediaInfo.Exception = new MediaDownloaderException(info.GetValueOrDefault("reason") ?? "No video info");
                    }
                    else
                    {
                        mediaInfo.Title = info.GetValueOrDefault("title");
                        // Combined streams come first and DASH ones after them. ParseStreams is
                        // lazy, so ToArray parses both maps here, once.
                        mediaInfo.Links = ParseStreams(info.GetValueOrDefault("url_encoded_fmt_stream_map"), false)
                            .Concat(ParseStreams(info.GetValueOrDefault("adaptive_fmts"), true)).ToArray();
                    }
                }
                callback(mediaInfo);
            });
        }

        /// <summary>
        /// Picture-and-sound streams only: with PreferHD the best, otherwise the best below HD, or
        /// the smallest when all are HD.
        /// </summary>
        public override MediaLink ChooseLink(MediaInfo mediaInfo, bool preferHD)
        {
            // DASH and sound-only streams are dropped. OrderBy is stable, so among equal qualities
            // the later one wins at LastOrDefault. With 50, 100 and 1000, PreferHD gives 1000 and
            // otherwise 100. With only 1000 and 2000, the non-HD choice falls back to 1000.
            var links = mediaInfo.Links.OfType<VideoLink>().Where(link => link.StreamType == VideoStreamType.Video && !link.IsDash)
                .OrderBy(link => link.VideoStreamQuality).ToList();
            return preferHD ? links.LastOrDefault() : links.LastOrDefault(link => link.VideoStreamQuality < 1000) ?? links.FirstOrDefault();
        }

        private static IEnumerable<MediaLink> ParseStreams(string map, bool isDash)
        {
            // A missing or empty map yields no streams instead of one empty entry.
            if (string.IsNullOrEmpty(map))
            {
                yield break;
            }

            foreach (var entry in map.Split(','))
            {
                var stream = ParseQuery(entry);
                var type = stream.GetValueOrDefault("type") ?? string.Empty;
                var quality = stream.GetValueOrDefault("quality") ?? string.Empty;
                int streamQuality;
                // TryGetValue leaves 0 for a missing or unknown quality name.
                Qualities.TryGetValue(quality, out streamQuality);
                string format;
                // With no '/' in the type, IndexOf gives -1 and Substring(0) keeps the whole type
                // as the format. Any type not starting with "audio/", including an empty one,
                // counts as Video.
                yield return new VideoLink
                    {
                        Url = stream.GetValueOrDefault("url"),
                        MediaFormat = Formats.TryGetValue(type, out format) ? format : type.Substring(type.IndexOf('/') + 1),
                        MediaQuality = quality,
                        VideoStreamQuality = streamQuality,
                        StreamType = type.StartsWith("audio/") ? VideoStreamType.Audio : VideoStreamType.Video,
                        IsDash = isDash
                    };
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var values = new Dictionary<string, string>();
            // A pair without '=' gets an empty value, and a repeated key keeps its last value.
            // Splitting in at most two parts keeps any '=' inside a value.
            foreach (var pair in query.Split('&'))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                values[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : string.Empty;
            }
            return values;
        }

        private static string Decode(string value)
        {
            // '+' becomes a space before unescaping, as form encoding writes spaces, so an encoded
            // %2B still ends up as '+', e.g. "a+b%2Bc" gives "a b+c".
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}
