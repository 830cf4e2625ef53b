using System;
using Newtonsoft.Json;

namespace MediaDownloader.Downloader.Types
{
    /// <summary>
    /// What a provider found behind a link: the title and the streams it can be downloaded from.
    /// A failed look-up gives an instance whose Exception is set.
    /// </summary>
    public class MediaInfo
    {
        public string Title { get; set; }

        public MediaLink[] Links { get; set; }

        [JsonIgnore]
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// A song: the file is named after the artist and title.
    /// </summary>
    public class AudioInfo : MediaInfo
    {
        public string Artist { get; set; }

        /// <summary>
        /// The address the song was found under.
        /// </summary>
        public string SourceUrl { get; set; }
    }
}
