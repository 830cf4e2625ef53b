/*
 * Three named values; None comes first, so it is the default.
 */
namespace MediaDownloader.ViewModel
{
    public enum LastPlaylistModifier
    {
        None,
        Downloaded,
        Search
    }
}
