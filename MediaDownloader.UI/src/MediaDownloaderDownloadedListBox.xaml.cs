/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;
namespace MediaDownloader.UI.Controls {
    public partial class MediaDownloaderDownloadedListBox : UserControl {
        public MediaDownloaderDownloadedListBox() {
            InitializeComponent();
        }
    }
}
