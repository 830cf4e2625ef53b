using System.IO;

namespace MediaDownloader.Downloader.Types
{
    public enum AudioStreamType
    {
        Compressed
    }

    /// <summary>
    /// Video is a stream with picture; Audio is the sound-only stream of a video.
    /// </summary>
    public enum VideoStreamType
    {
        Video,
        Audio
    }

    /// <summary>
    /// One stream of a media: where it is, its file format (the file extension) and its quality.
    /// </summary>
    public abstract class MediaLink
    {
        public string Url { get; set; }

        public string MediaFormat { get; set; }

        public string MediaQuality { get; set; }

        public abstract bool IsVideoLink { get; }
    }

    public class AudioLink : MediaLink
    {
        /// <summary>
        /// The format is taken from the file extension of the address, mp3 when it has none.
        /// </summary>
        public AudioLink(string url, AudioStreamType audioStreamType)
        {
            Url = url;
            AudioStreamType = audioStreamType;
            MediaFormat = Path.GetExtension(new System.Uri(url).AbsolutePath).TrimStart('.');
            if (MediaFormat.Length == 0)
            {
                MediaFormat = "mp3";
            }
            MediaQuality = string.Empty;
        }

        public AudioStreamType AudioStreamType { get; set; }

        public override bool IsVideoLink
        {
            get { return false; }
        }
    }

    /// <summary>
    /// A stream of a video. VideoStreamQuality grows with the picture size (hd720 is 1000, medium
    /// 100); DASH streams carry picture or sound only.
    /// </summary>
    public class VideoLink : MediaLink
    {
        public int VideoStreamQuality { get; set; }

        public VideoStreamType StreamType { get; set; }

        public bool IsDash { get; set; }

        public override bool IsVideoLink
        {
            get { return true; }
        }
    }
}
