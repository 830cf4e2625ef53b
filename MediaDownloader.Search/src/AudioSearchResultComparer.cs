/*
 * Treats two audio results as equal when their Url strings match, so Distinct keeps only the first
 * of each link.
 */
using System.Collections.Generic;

namespace MediaDownloader.Search
{
    internal class AudioSearchResultComparer : IEqualityComparer<AudioSearchResult>
    {
        public bool Equals(AudioSearchResult x, AudioSearchResult y)
        {
            return x.Url == y.Url;
        }

        public int GetHashCode(AudioSearchResult obj)
        {
            return obj.Url.GetHashCode();
        }
    }
}
