// Stand-in for YouTube's video information and media servers (www.youtube.com): for any video id
// a title and stream maps of several qualities (picture and sound together, except for a live video;
// DASH picture-only and sound-only), and the bytes behind each stream, computed from the id and the
// stream's itag (an MP4 stream starts with its movie header).
using System;
using System.Buffers.Binary;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Services
{
    public static class YouTubeVideos
    {
        public const string Host = "www.youtube.com";

        /// <summary>Bytes a second (32 kbit/s): an MP4 stream's header gives the time its size takes at this rate.</summary>
        private const int BytesPerSecond = 4000;

        private sealed class Stream
        {
            public int Itag;
            public string Type;
            public string Quality;
            public int Size;
            public bool IsDash;
        }

        private static readonly Stream[] Streams =
            {
                new Stream { Itag = 22, Type = "video/mp4", Quality = "hd720", Size = 300000 },
                new Stream { Itag = 18, Type = "video/mp4", Quality = "medium", Size = 120000 },
                new Stream { Itag = 36, Type = "video/3gpp", Quality = "small", Size = 40000 },
                new Stream { Itag = 137, Type = "video/mp4", Quality = "hd1080", Size = 500000, IsDash = true },
                new Stream { Itag = 136, Type = "video/mp4", Quality = "hd720", Size = 250000, IsDash = true },
                new Stream { Itag = 140, Type = "audio/mp4", Quality = "medium", Size = 60000, IsDash = true }
            };

        /// <summary>
        /// Called by the proxy's first start with the other built-in servers.
        /// </summary>
        public static void Register()
        {
            ServicesProxy.Register(Host, Answer);
        }

        /// <summary>
        /// /get_video_info?video_id=ID: url-encoded status, title, url_encoded_fmt_stream_map and
        /// adaptive_fmts; /videoplayback?id=ID&amp;itag=N: the stream's bytes.
        /// </summary>
        private static ServiceResponse Answer(ServiceRequest request)
        {
            var info = request.Url.AbsolutePath == "/get_video_info";
            var id = request.Query(info ? "video_id" : "id");
            var valid = id != null && Regex.IsMatch(id, @"^[\w-]{11}$");
            if (info)
            {
                // A video whose id ends in '-' is a live broadcast, offered only as DASH streams.
                return ServiceResponse.Text(valid
                    ? "status=ok&title=" + Uri.EscapeDataString("Video " + id) + "&url_encoded_fmt_stream_map=" + (id.EndsWith("-") ? string.Empty : Map(id, false)) + "&adaptive_fmts=" + Map(id, true)
                    : "status=fail&reason=" + Uri.EscapeDataString("Invalid video id"), "application/x-www-form-urlencoded");
            }

            var stream = Streams.FirstOrDefault(s => s.Itag.ToString() == request.Query("itag"));
            if (!valid || stream == null || request.Url.AbsolutePath != "/videoplayback")
            {
                return ServiceResponse.Text("Not found", status: 404);
            }
            var body = new byte[stream.Size];
            new Random(Seed(id) * 31 + stream.Itag).NextBytes(body);
            if (stream.Type.EndsWith("/mp4"))
            {
                // A 'moov' box holding a version 0 'mvhd' (108 bytes) whose timescale is the byte rate
                // and whose duration is the size, the rest of the stream random.
                Array.Clear(body, 0, 116);
                BinaryPrimitives.WriteInt32BigEndian(body, 116);
                Encoding.ASCII.GetBytes("moov", 0, 4, body, 4);
                BinaryPrimitives.WriteInt32BigEndian(body.AsSpan(8), 108);
                Encoding.ASCII.GetBytes("mvhd", 0, 4, body, 12);
                BinaryPrimitives.WriteInt32BigEndian(body.AsSpan(28), BytesPerSecond);
                BinaryPrimitives.WriteInt32BigEndian(body.AsSpan(32), stream.Size);
            }
            return ServiceResponse.Bytes(body, stream.Type);
        }

        private static string Map(string id, bool dash)
        {
            return Uri.EscapeDataString(string.Join(",", Streams.Where(s => s.IsDash == dash).Select(s =>
                "itag=" + s.Itag + "&type=" + Uri.EscapeDataString(s.Type) + "&quality=" + s.Quality +
                "&url=" + Uri.EscapeDataString("http://" + Host + "/videoplayback?id=" + id + "&itag=" + s.Itag))));
        }

        private static int Seed(string id)
        {
            return id.Aggregate(17, (seed, c) => seed * 31 + c);
        }
    }
}
