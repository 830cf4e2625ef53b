/*
 * Builds on the video provider's info lookup: it takes the first sound-only stream from the parsed
 * links and returns an AudioInfo with that one AudioLink, keeping the title, the source URL and
 * any lookup error.
 */
using System;
using System.Linq;
using MediaDownloader.Downloader.Types;

namespace MediaDownloader.Downloader.Providers
{
    /// <summary>
    /// The sound of a YouTube video: its sound-only stream, downloaded as a song named after the
    /// video's title.
    /// </summary>
    public class YouTubeAudioDownloadProvider : YouTubeDownloadProvider
    {
        public override void ReceiveMediaInfo(string url, Action<MediaInfo> callback)
        {
            base.ReceiveMediaInfo(url, mediaInfo =>
            {
                var audioInfo = new AudioInfo { Title = mediaInfo.Title, SourceUrl = url, Exception = mediaInfo.Exception };
                // Only the first stream of an audio type counts. With none, and no earlier error,
                // the info carries "No audio stream", which ActiveDownload.Start turns into a
                // failed download.
                var stream = mediaInfo.Exception == null
                    ? mediaInfo.Links.OfType<VideoLink>().FirstOrDefault(link => link.StreamType == VideoStreamType.Audio)
                    : null;
                if (stream != null)
                {
                    audioInfo.Links = new MediaLink[]
                        {
                            new AudioLink(stream.Url, AudioStreamType.Compressed) { MediaFormat = stream.MediaFormat, MediaQuality = stream.MediaQuality }
                        };
                }
                else if (audioInfo.Exception == null)
                {
                    audioInfo.Exception = new MediaDownloaderException("No audio stream");
                }
                callback(audioInfo);
            });
        }

        public override MediaLink ChooseLink(MediaInfo mediaInfo, bool preferHD)
        {
            // Info without an error holds just the one link built above, so that link is the
            // choice and PreferHD does not matter.
            return mediaInfo.Links.FirstOrDefault();
        }
    }
}
