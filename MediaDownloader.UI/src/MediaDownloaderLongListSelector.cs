/*
 * Extends the phone LongListSelector so that SelectedItem and IsFlatList become bindable
 * dependency properties. User selections flow from the base SelectionChanged event into the new
 * SelectedItem. Values set on either new property are copied back to the base control's own
 * property by the static change callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;


namespace MediaDownloader.UI.Controls {
    
    public class MediaDownloaderLongListSelector : LongListSelector {
        public static readonly DependencyProperty SelectedItemProperty =
        DependencyProperty.Register("SelectedItem", typeof(object), typeof(LongListSelector), new PropertyMetadata(null,OnSelectedItemChanged));


        public MediaDownloaderLongListSelector()
            : base() {
            // Subscribing here copies every base selection change into the bindable property.
            base.SelectionChanged += new SelectionChangedEventHandler(MediaDownloaderLongListSelector_SelectionChanged);
            
        }
        private void MediaDownloaderLongListSelector_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.SelectedItem = base.SelectedItem;
        }


        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Casting to the base type makes the assignment reach the hidden base property, not
            // this class's new one.
            LongListSelector control = (LongListSelector)d;
            control.SelectedItem = e.NewValue;
        }
        public new object SelectedItem {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly DependencyProperty IsFlatListProperty =
      DependencyProperty.Register("IsFlatList", typeof(bool),
      typeof(LongListSelector), new PropertyMetadata(false, OnIsFlatListChanged));

        private static void OnIsFlatListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Uses the same cast, so the bound value reaches the base IsFlatList.
            LongListSelector control = (LongListSelector)d;
            control.IsFlatList = (bool)e.NewValue;
        }

        public new bool IsFlatList {
            get { return (bool)GetValue(IsFlatListProperty); }
            set { SetValue(IsFlatListProperty, value); }
        }
    }
}
