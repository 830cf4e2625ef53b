/*
 * Search failure carrying an IsCritical flag that defaults to true. The second constructor also
 * records the query and the length of the feed text in Data. Data is replaced by a
 * string-to-string dictionary, so it holds only those two entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace MediaDownloader.Search
{
    public class MediaDownloaderSearchException : Exception
    {
        private readonly Dictionary<string, string> _dictionary = new Dictionary<string, string>(1);
        public override IDictionary Data { get { return _dictionary; } }

        public bool IsCritical { get; private set; }

        public MediaDownloaderSearchException(string message, bool isCritical = true)
            : base(message)
        {
            IsCritical = isCritical;
        }

        public MediaDownloaderSearchException(string message, string query, string feedContent, bool isCritical = true)
            : this(message, isCritical)
        {
            _dictionary.Add("SearchQuery", query);
            // Only the length of the feed is stored, not its text. A null feed counts as empty, so
            // null gives "0", and a 1500-character page gives "1500".
            _dictionary.Add("FeedContentLength", (feedContent ?? string.Empty).Length.ToString(CultureInfo.InvariantCulture));
        }
    }
}
