namespace MediaDownloader.Search
{
    /// <summary>
    /// Represend video search result item.
    /// </summary>
    public class VideoSearchResult : SearchResult
    {
        /// <summary>
        /// Gets or sets video preview thumbnail URL.
        /// </summary>
        /// <value>
        /// Video preview thumbnail URL.
        /// </value>
        public string Thumbnail { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether video can be played in HD resolution.
        /// </summary>
        /// <value>
        /// <c>true</c> if HD available; otherwise, <c>false</c>.
        /// </value>
        public bool HasHD { get; set; }
    }
}
