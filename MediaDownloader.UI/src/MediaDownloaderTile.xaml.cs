/*
 * A Button-derived tile whose constructor loads its XAML and which adds a bindable Title string.
 */
using System.Windows;
using System.Windows.Controls;
namespace MediaDownloader.UI.Controls {
	public partial class MediaDownloaderTile : Button {
        /// <summary>
        /// Registered with a null default, so Title stays null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
       DependencyProperty.Register("Title", typeof(string),
       typeof(MediaDownloaderTile), new PropertyMetadata(null));

        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public MediaDownloaderTile() {
            InitializeComponent();
        }
    }
}
