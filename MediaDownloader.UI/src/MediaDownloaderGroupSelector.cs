using Microsoft.Phone.Controls;

namespace MediaDownloader.UI.Controls
{
    /// <summary>
    /// Lets the user pick one of the groups in ItemsSource through the toolkit's group view;
    /// GroupViewClosing hands back the picked group as SelectedGroup.
    /// </summary>
    public class MediaDownloaderGroupSelector: LongListSelector
    {
        public void Show()
        {
            DisplayGroupView();
        }
    }
}
