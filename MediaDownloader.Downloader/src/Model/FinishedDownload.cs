/*
 * Copies from a finished ActiveDownload only the media, link, provider type, size and file
 * location, leaving out its id, URL, state and task. The empty constructor is for reading back.
 */
namespace MediaDownloader.Downloader.Model
{
    /// <summary>
    /// A completed download as the Downloaded list keeps it.
    /// </summary>
    public class FinishedDownload : Download
    {
        public FinishedDownload()
        {
        }

        public FinishedDownload(ActiveDownload activeDownload)
        {
            MediaInfo = activeDownload.MediaInfo;
            Link = activeDownload.Link;
            ProviderType = activeDownload.ProviderType;
            BytesDownloadTotal = activeDownload.BytesDownloadTotal;
            IsolatedStorageFileLocation = activeDownload.IsolatedStorageFileLocation;
        }
    }
}
