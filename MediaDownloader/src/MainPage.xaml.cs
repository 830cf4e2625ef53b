/*
 * Main page that routes messenger traffic to navigation and to its search control, and shifts the
 * pivot down while the system tray is shown.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using GalaSoft.MvvmLight.Messaging;
using MediaDownloader.Messages;
using MediaDownloader.ViewModel;

namespace MediaDownloader
{
    public partial class MainPage
    {
        public MainPage()
        {
            // Initialize page
            InitializeComponent();

            // Hook to messenger
            Messenger.Default.Register<Uri>(this, uri => NavigationService.Navigate(uri));
            // The search control is registered as the recipient of each search message type, so
            // its own methods handle that message.
            Messenger.Default.Register<DismissSIPOnSearchMessage>(search, e => search.OnDismissSIPMessage(e));
            Messenger.Default.Register<ExpandSearchBoxMessage>(search, e => search.ExpandSearchBox(e));
            Messenger.Default.Register<CollapseSearchBoxMessage>(search, e => search.CollapseSearchBox(e));
        }

        /// <summary>
        /// A 15-pixel top margin keeps the pivot clear of the system tray when that setting is on;
        /// otherwise there is no margin.
        /// </summary>
        private void MainPageOnLoaded(object sender, RoutedEventArgs e)
        {
            // For show application tray
            mainPivot.Margin = ViewModelLocator.SettingsStatic.ShowSystemTray
                                      ? new Thickness(0, 15, 0, 0)
                                      : new Thickness(0);
        }
    }
}
