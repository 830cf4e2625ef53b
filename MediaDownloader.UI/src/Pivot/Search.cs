using System.Windows;
using System.Windows.Controls;
using MediaDownloader.Messages;

namespace MediaDownloader.UI.Pivot
{
    /// <summary>
    /// The search pivot's search box: collapsed until the search button expands it, collapsed
    /// again when it loses focus.
    /// </summary>
    public class Search: UserControl
    {
        private readonly TextBox _searchBox = new TextBox { Name = "searchBox", Visibility = Visibility.Collapsed };

        public Search()
        {
            Content = _searchBox;
        }

        public void ExpandSearchBox(ExpandSearchBoxMessage message)
        {
            _searchBox.Visibility = Visibility.Visible;
            _searchBox.Focus();
        }

        public void CollapseSearchBox(CollapseSearchBoxMessage message)
        {
            _searchBox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Taking the focus off the box hides the on-screen keyboard.
        /// </summary>
        public void OnDismissSIPMessage(DismissSIPOnSearchMessage message)
        {
            Focus();
        }
    }
}
