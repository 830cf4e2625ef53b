/*
 * Base for search providers. A subclass starts work in QuerySearch, turns raw reply text into
 * results in ParseSearchResult, and reports through RaiseSearchCompleted or RaiseSearchError, each
 * of which fires its event with the subclass as sender. Query holds the raw query text so that
 * error reports can carry it.
 */
using System.Collections.Generic;

namespace MediaDownloader.Search
{
    public abstract class BaseSearch
    {
        public delegate void SearchErrorEventHandler(object sender, MediaDownloaderSearchException exception);
        public delegate void SearchResultEventHandler(object sender, IEnumerable<SearchResult> results);

        public event SearchResultEventHandler SearchCompleted;
        public event SearchErrorEventHandler SearchError;

        protected string Query;

        public abstract void QuerySearch(string query, uint startIndex, uint maxResults);
        protected abstract void ParseSearchResult(string result);

        protected void RaiseSearchCompleted(IEnumerable<SearchResult> results)
        {
            // Copying the delegate to a local means a subscriber leaving between the null check
            // and the call cannot cause a null invocation.
            var handler = SearchCompleted;
            if (handler != null) handler(this, results);
        }

        protected void RaiseSearchError(MediaDownloaderSearchException exception)
        {
            var handler = SearchError;
            if (handler != null) handler(this, exception);
        }
    }
}
