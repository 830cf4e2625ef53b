using System.Linq;
using System.Text.RegularExpressions;
using MediaDownloader.Downloader.Model;
using MediaDownloader.Downloader.Providers;
using MediaDownloader.Downloader.Types;

namespace MediaDownloader.Downloader
{
    /// <summary>
    /// Finds the provider for a link and creates the downloads.
    /// </summary>
    public static class DownloadManager
    {
        private static readonly DownloadProvider[] Providers =
            {
                new YouTubeDownloadProvider(),
                new DirectAudioDownloadProvider()
            };

        /// <summary>
        /// The provider that takes the link; realUrl is the link in the form the provider works
        /// with (mobile links become desktop ones).
        /// </summary>
        /// <exception cref="MediaDownloaderException">"No provider for given url"</exception>
        public static DownloadProvider GetProviderForUrl(string url, out string realUrl)
        {
            foreach (var provider in Providers)
            {
                if (provider.MobileUrlPattern != null && Regex.IsMatch(url, provider.MobileUrlPattern))
                {
                    realUrl = provider.TransformMobileUrlIntoDesktop(url);
                    return provider;
                }
                if (Regex.IsMatch(url, provider.UrlPattern))
                {
                    realUrl = url;
                    return provider;
                }
            }
            throw new MediaDownloaderException("No provider for given url");
        }

        /// <summary>
        /// A new download, Queued until its Start; null when the media info handed in has nothing
        /// to download. Without media info, the provider gets it when the download starts.
        /// </summary>
        public static ActiveDownload AddDownload(string url, DownloadProvider provider, MediaInfo mediaInfo)
        {
            if (mediaInfo != null && (mediaInfo.Exception != null || mediaInfo.Links == null || !mediaInfo.Links.Any()))
            {
                return null;
            }
            return new ActiveDownload(url, provider, mediaInfo);
        }
    }
}
