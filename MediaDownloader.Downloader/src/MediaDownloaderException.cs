using System;

namespace MediaDownloader.Downloader
{
    /// <summary>
    /// Raised by the downloader and its providers; callers tell the cases apart by the message.
    /// </summary>
    public class MediaDownloaderException : Exception
    {
        public MediaDownloaderException(string message)
            : base(message)
        {
        }
    }
}
