/*
 * Three filter values, with All as the default zero value.
 */
namespace MediaDownloader.ViewModel
{
    public enum DownloadsListFilter
    {
        All,
        Audio,
        Video
    }
}
