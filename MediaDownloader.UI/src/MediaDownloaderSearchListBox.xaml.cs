/*
 * Code-behind for a XAML user control that only loads its markup.
 */
using System.Windows.Controls;

namespace MediaDownloader.UI.Controls
{
    public partial class MediaDownloaderSearchListBox: UserControl
    {
        public MediaDownloaderSearchListBox()
        {
            InitializeComponent();
        }
    }
}
