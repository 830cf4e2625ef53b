using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using MediaDownloader.Downloader.Types;

namespace MediaDownloader.Downloader.Providers
{
    /// <summary>
    /// Knows one kind of link: which addresses it takes (UrlPattern, and MobileUrlPattern for the
    /// mobile form that TransformMobileUrlIntoDesktop rewrites), what media is behind one and which
    /// of its links to download.
    /// </summary>
    public abstract class DownloadProvider
    {
        /// <summary>
        /// Adult content is downloaded only after the user confirms his age.
        /// </summary>
        public virtual bool IsAdult
        {
            get { return false; }
        }

        public abstract string UrlPattern { get; }

        public virtual string MobileUrlPattern
        {
            get { return null; }
        }

        public virtual string TransformMobileUrlIntoDesktop(string url)
        {
            return url;
        }

        /// <summary>
        /// Calls back, possibly off the UI thread, with the media info of the link; on failure its
        /// Exception is set.
        /// </summary>
        public abstract void ReceiveMediaInfo(string url, Action<MediaInfo> callback);

        /// <summary>
        /// The link to download; null when none suits.
        /// </summary>
        public virtual MediaLink ChooseLink(MediaInfo mediaInfo, bool preferHD)
        {
            return mediaInfo.Links.FirstOrDefault();
        }

        /// <summary>
        /// Fetches the text at the address on a worker and calls back with it or with the error.
        /// </summary>
        protected static void GetString(string url, Action<string, Exception> callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                string data = null;
                Exception error = null;
                try
                {
                    using (var response = WebRequest.Create(url).GetResponse())
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        data = reader.ReadToEnd();
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                callback(data, error);
            });
        }
    }
}
