using System;
using System.IO;
using MediaDownloader.Downloader.Types;

namespace MediaDownloader.Downloader.Providers
{
    /// <summary>
    /// The mp3 files that audio search results point at (VK's servers and the FakeMp3Search
    /// host). A pasted link is named after its file; a found song comes with its own AudioInfo.
    /// </summary>
    public class DirectAudioDownloadProvider : DownloadProvider
    {
        public override string UrlPattern
        {
            get { return @"^https?://(([\w-]+\.)*(vk\.me|vk\.com|userapi\.com)|203\.0\.113\.10)/\S+\.mp3($|\?)"; }
        }

        public override void ReceiveMediaInfo(string url, Action<MediaInfo> callback)
        {
            callback(new AudioInfo
                {
                    Title = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath)),
                    SourceUrl = url,
                    Links = new MediaLink[] { new AudioLink(url, AudioStreamType.Compressed) }
                });
        }
    }
}
