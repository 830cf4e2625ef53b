// Stand-in for the Windows Phone platform: pages, the frame that navigates between them (a page is found
// by the path of its .xaml, "/Page.xaml" or "/Assembly;component/Path/Page.xaml?key=value"), and the
// pivot, the phone toolkit's LongListSelector with its group view (the group picker goes through the host hook).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using WindowsPhone;

namespace System.Windows.Navigation
{
    public class NavigationContext
    {
        private readonly Dictionary<string, string> _queryString = new Dictionary<string, string>();

        internal NavigationContext(Uri uri)
        {
            string text = uri.OriginalString;
            int query = text.IndexOf('?');
            foreach (string pair in query < 0 ? new string[0] : text.Substring(query + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                _queryString[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
        }

        public IDictionary<string, string> QueryString
        {
            get { return _queryString; }
        }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public void GoBack()
        {
            _frame.GoBack();
        }
    }
}

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
    }

    /// <summary>
    /// Shows one page at a time and keeps the pages left behind for GoBack. Navigation runs on the UI
    /// thread after the call, as on the phone; each one is shown through the host hook.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<KeyValuePair<Uri, Page>> _backStack = new Stack<KeyValuePair<Uri, Page>>();

        private readonly NavigationService _service;

        public PhoneApplicationFrame()
        {
            _service = new NavigationService(this);
        }

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public Uri CurrentSource { get; private set; }

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            Host.Show("navigate", source.OriginalString);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                Page page;
                try
                {
                    page = Load(source);
                }
                catch (Exception ex)
                {
                    var args = new NavigationFailedEventArgs(ex is TargetInvocationException ? ex.InnerException : ex);
                    if (NavigationFailed != null)
                    {
                        NavigationFailed(this, args);
                    }
                    throw args.Exception;
                }
                Show(source, page, NavigationMode.New);
            });
            // Always true in this stub, since nothing here can cancel a navigation, unlike the
            // phone's frame, which can report false. The page loads later on the dispatcher, so a
            // load failure reaches callers only through NavigationFailed and the rethrow that
            // follows it.
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
            {
                throw new InvalidOperationException("No entries in the back stack to navigate back to.");
            }
            Host.Show("navigate", "back");
            KeyValuePair<Uri, Page> entry = _backStack.Pop();
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(entry.Key, entry.Value, NavigationMode.Back));
        }

        /// <summary>The page whose .xaml the address names: its x:Class, made by its constructor.</summary>
        private static Page Load(Uri source)
        {
            Assembly assembly;
            XElement root = Xaml.Read(source, Application.Current.GetType().Assembly, out assembly);
            string className = (string)root.Attribute(XName.Get("Class", Xaml.X));
            return (Page)Activator.CreateInstance(assembly.GetType(className, true));
        }

        private void Show(Uri source, Page page, NavigationMode mode)
        {
            var old = Content as Page;
            var args = new NavigationEventArgs(source) { IsNavigationInitiator = true };
            if (old != null)
            {
                old.OnNavigatedFrom(args);
                if (mode == NavigationMode.New)
                {
                    _backStack.Push(new KeyValuePair<Uri, Page>(CurrentSource, old));
                }
            }
            CurrentSource = source;
            Content = page;
            page.NavigationService = _service;
            page.NavigationContext = new NavigationContext(source);
            page.OnNavigatedTo(args);
            page.RaiseLoaded();
            if (Navigated != null)
            {
                Navigated(this, args);
            }
        }
    }

    /// <summary>Pages side by side; the host's swipe sets SelectedIndex.</summary>
    public class Pivot : Control
    {
        private readonly Collection<object> _items = new Collection<object>();

        public Collection<object> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// A plain property in this stub: setting it raises no SelectionChanged and changes no
        /// shown item, whereas the phone's Pivot raises SelectionChanged when the selection moves.
        /// </summary>
        public int SelectedIndex { get; set; }
    }

    public class PivotItem : ContentControl
    {
    }

    public class GroupViewClosingEventArgs : EventArgs
    {
        public GroupViewClosingEventArgs(object selectedGroup)
        {
            SelectedGroup = selectedGroup;
        }

        public object SelectedGroup { get; private set; }
    }

    /// <summary>The phone toolkit's list: items or groups of items, one selected item, a group view to jump by.</summary>
    public class LongListSelector : Control
    {
        private object _selectedItem;

        public IEnumerable ItemsSource { get; set; }

        public bool IsFlatList { get; set; }

        public DataTemplate GroupItemTemplate { get; set; }

        public ItemsPanelTemplate GroupItemsPanel { get; set; }

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler<GroupViewClosingEventArgs> GroupViewClosing;

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                object old = _selectedItem;
                _selectedItem = value;
                if (!Equals(old, value) && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, value == null ? new object[0] : new[] { value }));
                }
            }
        }

        /// <summary>
        /// Shows the groups (the items of ItemsSource) through the host hook; the answer, a group's
        /// text or its index from 0, is the group picked, none when dismissed.
        /// </summary>
        public void DisplayGroupView()
        {
            List<object> groups = ItemsSource == null ? new List<object>() : ItemsSource.Cast<object>().ToList();
            string[] choices = groups.Select(group => Convert.ToString(group)).ToArray();
            string answer = Host.Ask("groups", "Pick a group", choices);
            // The answer is matched to a group's text first and then read as an index. With groups
            // "a" and "b", the answers "b" and "1" both pick "b", while "5", "-1", an unmatched
            // text or null give a null SelectedGroup. GroupViewClosing is raised in every case,
            // and at once, not when a shown view closes.
            int index = Array.IndexOf(choices, answer);
            if (index < 0 && !int.TryParse(answer, out index))
            {
                index = -1;
            }
            if (GroupViewClosing != null)
            {
                GroupViewClosing(this, new GroupViewClosingEventArgs(index >= 0 && index < groups.Count ? groups[index] : null));
            }
        }
    }
}
