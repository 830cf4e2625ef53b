/*
 * Sends one query to every audio provider in a list built by the constructor and relays each
 * provider's completion and error events as the engine's own. Listeners subscribe once on the
 * engine. Each provider that completes produces its own SearchCompleted batch, so more providers
 * mean more batches per query, with no merging.
 */
using System.Collections.Generic;
using MediaDownloader.Debug;

namespace MediaDownloader.Search
{
    public class AudioSearchEngine : BaseSearch
    {
        private readonly List<BaseSearch> _audioSearchProviders;

        public AudioSearchEngine()
        {
            _audioSearchProviders = new List<BaseSearch>()
                {
                    new FakeMp3Search(),
                };

            // Subscribe on events
            foreach (var audioProvider in _audioSearchProviders)
            {
                audioProvider.SearchCompleted += OnAudioProviderSearchCompleted;
                audioProvider.SearchError += OnAudioProviderSearchError;
            }
        }

        public override void QuerySearch(string query, uint startIndex, uint maxResults)
        {
            Log.Trace("CALL AudioSearchEngine.QuerySearch(string, uint, uint)");

            foreach (var audioProvider in _audioSearchProviders)
            {
                // Providers are called in list order, and each gets the same startIndex and
                // maxResults, so paging is left to the providers.
                audioProvider.QuerySearch(query, startIndex, maxResults);
            }
        }

        protected override void ParseSearchResult(string result)
        {
            // Not need
        }

        private void OnAudioProviderSearchCompleted(object sender, IEnumerable<SearchResult> results)
        {
            // RaiseSearchCompleted passes the engine as sender, so listeners cannot tell which
            // provider produced the batch.
            RaiseSearchCompleted(results);
        }

        private void OnAudioProviderSearchError(object sender, MediaDownloaderSearchException exception)
        {
            RaiseSearchError(exception);
        }
    }
}
