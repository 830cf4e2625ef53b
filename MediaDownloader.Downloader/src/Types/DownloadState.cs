namespace MediaDownloader.Downloader.Types
{
    /// <summary>
    /// Queued until started; Initializing while the media info is fetched; Downloading while bytes
    /// arrive; Waiting while a background transfer waits for the phone's conditions; then Completed
    /// or Failed.
    /// </summary>
    public enum DownloadState
    {
        Queued,
        Initializing,
        Downloading,
        Waiting,
        Completed,
        Failed
    }
}
