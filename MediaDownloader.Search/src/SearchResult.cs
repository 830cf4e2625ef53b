using System.ComponentModel;

namespace MediaDownloader.Search
{
    /// <summary>
    /// Represend base class for search result items.
    /// </summary>
    public class SearchResult
    {
        /// <summary>
        /// Gets or sets search result title.
        /// </summary>
        /// <value>
        /// The search result title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets search result description.
        /// </summary>
        /// <value>
        /// The search result description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets URL of search result item.
        /// </summary>
        /// <value>
        /// URL of search result item.
        /// </value>
        public string Url { get; set; }

        /// <summary>
        /// Duration in seconds.
        /// </summary>
        public uint Duration { get; set; }

        /// <summary>
        /// Gets value indicating whether duration presented for search result.
        /// </summary>
        /// <value>
        /// <c>true</c> if duration presented; otherwise, <c>false</c>.
        /// </value>
        public bool DurationPresented
        {
            // Zero doubles as "unknown", so a genuine zero-second item reports no duration.
            get { return Duration != 0; }
        }

        /// <summary>
        /// File size in bytes.
        /// </summary>
        public long Size { get; set; }
    }
}
