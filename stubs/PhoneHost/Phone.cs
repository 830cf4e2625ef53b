// Stand-in for the phone itself: it starts the app as the phone does (WMAppManifest.xml's start page and
// audio agent, the lifetime events) and turns typed lines into what a finger would do.
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using MediaDownloader;
using MediaDownloader.ViewModel;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Services;
using WindowsPhone;

namespace PhoneHost
{
    public static class Phone
    {
        /// <summary>The tabs of MainPage's pivot, whose DataContext bindings the stand-in's loader leaves out.</summary>
        private static readonly string[] Tabs = { "Home", "Activity", "Downloaded", "Search" };

        public const string Help =
            "help                          this list\n" +
            "get <path>                    a value on the view model locator (Search.Query, Search.Results[0]) or\n" +
            "                              a named element of the page (mainPivot.Margin); a command shows enabled/disabled\n" +
            "set <path> <value>            sets it; the value is text, a number, true/false or a path (Settings.SupportedCultures[4])\n" +
            "run <path> [arg]              runs a command with what the view would pass: a path, a number, a key, text,\n" +
            "                              or 'swipe N' (the pivot's SelectionChanged when swiped to tab N)\n" +
            "swipe <N>                     swipes the start page's pivot to tab N (0 Home, 1 Activity, 2 Downloaded, 3 Search)\n" +
            "click <name>                  taps a named element of the current page\n" +
            "doubletap <name>              double-taps it\n" +
            "slide <name> <value>          a finger on a named slider moves it to the value, then leaves it\n" +
            "open <address>                opens a page address as a link into the app does; the address is the rest\n" +
            "                              of the line (/MediaDownloader.UI;component/MediaDownloaderPlayerPage.xaml?path=<file>)\n" +
            "back                          the back key (on the first page it closes the app)\n" +
            "leave | return | close        sends the app to the background, brings it back, closes it\n" +
            "volume play|pause|next|previous   the phone's volume control for the background audio (no buttons while it has no track)\n" +
            "network wifi|ethernet|gsm|cdma|none   the phone's connection; the app is told of the change\n" +
            "pc wifi <address> | list | get <name>   the PC companion: reached at a Wi-Fi address too; asks the\n" +
            "                              connected phone for its media list or a file\n" +
            "When a question is open, the next line is the answer (a button's text or number, or the typed text).";

        public static App App { get; private set; }

        /// <summary>What the bindings' Source={StaticResource Locator} is.</summary>
        public static ViewModelLocator Locator { get; private set; }

        public static bool IsClosed { get; private set; }

        public static Page Page
        {
            get { return App.RootFrame.Content as Page; }
        }

        /// <summary>Starts the app: the audio agent and start page from its manifest, App, Launching, the start page.</summary>
        public static void Start()
        {
            XElement manifest;
            using (var stream = typeof(App).Assembly.GetManifestResourceStream("WMAppManifest.xml"))
            {
                manifest = XDocument.Load(stream).Root;
            }
            XElement agent = manifest.Descendants().FirstOrDefault(e => e.Name.LocalName == "BackgroundServiceAgent" && (string)e.Attribute("Specifier") == "AudioPlayerAgent");
            if (agent != null)
            {
                // The real BackgroundAudioPlayer has no AgentType to set, because the phone itself
                // starts the agent that the manifest names; in this stub, the agent type has to be
                // loaded from the manifest and set here.
                BackgroundAudioPlayer.AgentType = Assembly.Load((string)agent.Attribute("Source")).GetType((string)agent.Attribute("Type"), true);
            }
            string startPage = (string)manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");

            IsClosed = false;
            App = new App();
            Locator = new ViewModelLocator();
            // The real PhoneApplicationService has no RaiseLaunching, because the phone raises
            // Launching itself; in this stub, every lifetime event is raised by hand.
            PhoneApplicationService.Current.RaiseLaunching();
            App.RootFrame.Navigate(new Uri("/" + startPage, UriKind.Relative));
            // The start page's command bindings ask CanExecute at once (MainPage.xaml's bindings, which the
            // stand-in's loader leaves out), which reads the connection state and so starts the app's network check.
            Locator.Activity.AddNewDownloadCommand.CanExecute(null);
            // The Downloaded tab's list binds its view once the page is up, after the lists are restored.
            Deployment.Current.Dispatcher.BeginInvoke(() => Locator.Downloaded.DownloadsView.ToString());
        }

        /// <summary>
        /// The app goes to the background (start key): it is deactivated and stays dormant. As on the phone,
        /// the application settings are saved when the app leaves or closes.
        /// </summary>
        public static void Leave()
        {
            PhoneApplicationService.Current.RaiseDeactivated();
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>The dormant app comes back.</summary>
        public static void Return()
        {
            // RaiseActivated(true) always reports that the app instance was preserved. A real
            // phone may instead tombstone a dormant app and restart its process, reporting false,
            // and this stub never does that.
            PhoneApplicationService.Current.RaiseActivated(true);
        }

        public static void Close()
        {
            PhoneApplicationService.Current.RaiseClosing();
            IsolatedStorageSettings.ApplicationSettings.Save();
            IsClosed = true;
        }

        /// <summary>What Pivot's SelectionChanged passes when the current page's pivot is swiped to tab N.</summary>
        public static SelectionChangedEventArgs Swipe(int index)
        {
            Pivot pivot = Page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(Page)).OfType<Pivot>().First();
            for (int i = 0; i < pivot.Items.Count && i < Tabs.Length; i++)
            {
                var item = (FrameworkElement)pivot.Items[i];
                item.DataContext = item.DataContext ?? Get(Tabs[i]);
            }
            var args = new SelectionChangedEventArgs(new[] { pivot.Items[pivot.SelectedIndex] }, new[] { pivot.Items[index] });
            pivot.SelectedIndex = index;
            return args;
        }

        /// <summary>Runs one typed line on the UI thread; says when it is not understood.</summary>
        public static void Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty;
            string first = words.Length > 1 ? words[1] : null;
            string rest = words.Length > 2 ? words[2] : null;
            Action action;
            try
            {
                action = Parse(verb, first, rest);
            }
            catch (Exception ex) when (!(ex is TargetInvocationException))
            {
                Say("not understood: " + line + " (" + ex.Message + ")");
                return;
            }
            if (action == null)
            {
                if (verb.Length > 0)
                {
                    Say("not understood: " + line + " (help lists the commands)");
                }
                return;
            }
            // What the app does in turn is its own: an exception there is the app's unhandled exception.
            action();
        }

        private static Action Parse(string verb, string first, string rest)
        {
            switch (verb + (first == null ? string.Empty : " ") + (rest == null ? string.Empty : "+"))
            {
                case "help":
                    return () => Say(Help);
                case "get ":
                    object value = Get(first);
                    return () => Say(first + " = " + Format(value));
                case "set +":
                    return Set(first, rest);
                case "run ":
                case "run +":
                    return Run(first, rest);
                case "swipe ":
                    // As MainPage's pivot bindings: SelectedIndex two-way, SelectionChanged to the command.
                    Action select = Set("Main.PivotSelectedIndex", first);
                    Action change = Run("Main.PivotItemSelectionChangedCommand", "swipe " + first);
                    return () =>
                    {
                        select();
                        change();
                    };
                case "click ":
                case "doubletap ":
                    var element = (UIElement)Page.FindName(first);
                    return element == null ? null : verb == "click" ? element.RaiseTap : (Action)element.RaiseDoubleTap;
                case "slide +":
                    var slider = Page.FindName(first) as Slider;
                    double to = double.Parse(rest, CultureInfo.InvariantCulture);
                    return slider == null ? null : (Action)(() =>
                    {
                        slider.RaiseMouse(true);
                        slider.Value = to;
                        slider.RaiseMouse(false);
                    });
                case "open ":
                case "open +":
                    var address = new Uri(rest == null ? first : first + " " + rest, UriKind.Relative);
                    return () => App.RootFrame.Navigate(address);
                case "back":
                    return () =>
                    {
                        if (App.RootFrame.CanGoBack)
                        {
                            App.RootFrame.GoBack();
                        }
                        else
                        {
                            Close();
                        }
                    };
                case "leave":
                    return Leave;
                case "return":
                    return Return;
                case "close":
                    return Close;
                case "volume ":
                    BackgroundAudioPlayer player = BackgroundAudioPlayer.Instance;
                    if (player.Track == null)
                    {
                        // A phone shows no transport buttons while the background audio player has no track.
                        return () => Say("volume: no track, so no buttons to press");
                    }
                    switch (first)
                    {
                        case "play":
                            return player.Play;
                        case "pause":
                            return player.Pause;
                        case "next":
                            return player.SkipNext;
                        case "previous":
                            return player.SkipPrevious;
                    }
                    return null;
                case "pc ":
                case "pc +":
                    PcSession session = PcCompanion.Usb.Session;
                    if (first == "wifi")
                    {
                        return () => PcCompanion.Usb.Register(rest);
                    }
                    if (session == null || session.Ended)
                    {
                        throw new InvalidOperationException("no phone connected to the PC companion");
                    }
                    return first == "list" ? () => session.QueueList() : first == "get" ? () => session.QueueFile(rest) : (Action)null;
                case "network ":
                    NetworkInterfaceType type = NetworkInterface.FromSetting(first);
                    // The real NetworkInterface.NetworkInterfaceType can only be read, and the
                    // phone changes it itself. This stub lets it be set, and FromSetting turns the
                    // typed name into the type.
                    return () => NetworkInterface.NetworkInterfaceType = type;
            }
            return null;
        }

        private static Action Set(string path, string text)
        {
            int dot = path.LastIndexOf('.');
            object owner = dot < 0 ? Locator : Get(path.Substring(0, dot));
            // The app's own state (licence and trial time among it) is the app's to set, never a finger's.
            if (owner is ApplicationViewModel)
            {
                throw new InvalidOperationException("the application's own state is not set from the keyboard");
            }
            PropertyInfo property = owner.GetType().GetProperty(path.Substring(dot + 1));
            object value = Convert(text, property.PropertyType);
            return () => property.SetValue(owner, value, null);
        }

        private static Action Run(string path, string text)
        {
            var command = (ICommand)Get(path);
            Type type = command.GetType().IsGenericType ? command.GetType().GetGenericArguments()[0] : typeof(object);
            object parameter = text == null ? null : Convert(text, type);
            return () => command.Execute(parameter);
        }

        /// <summary>A path's value: from the locator, or from a named element of the current page.</summary>
        public static object Get(string path)
        {
            string[] names = path.Split('.');
            string root = names[0].Split('[')[0];
            object value = Locator.GetType().GetProperty(root) != null ? Locator : Page.FindName(root);
            if (value != Locator)
            {
                names[0] = names[0].Substring(root.Length);
            }
            foreach (string name in names)
            {
                string[] parts = name.Split('[', ']');
                if (parts[0].Length > 0)
                {
                    PropertyInfo property = value.GetType().GetProperty(parts[0]);
                    FieldInfo field = property == null ? value.GetType().GetField(parts[0]) : null;
                    if (property == null && field == null)
                    {
                        throw new ArgumentException("no " + parts[0] + " on " + value.GetType().Name);
                    }
                    value = property != null ? property.GetValue(value, null) : field.GetValue(value);
                }
                if (parts.Length > 1)
                {
                    value = ((IEnumerable)value).Cast<object>().ElementAt(int.Parse(parts[1], CultureInfo.InvariantCulture));
                }
            }
            return value;
        }

        /// <summary>A typed value as the type: what the view would pass or set.</summary>
        private static object Convert(string text, Type type)
        {
            if (type == typeof(SelectionChangedEventArgs) && text.StartsWith("swipe ", StringComparison.Ordinal))
            {
                return Swipe(int.Parse(text.Substring(6), CultureInfo.InvariantCulture));
            }
            if (type == typeof(KeyEventArgs))
            {
                return new KeyEventArgs { Key = (Key)Enum.Parse(typeof(Key), text, true) };
            }
            if (type == typeof(RoutedPropertyChangedEventArgs<double>))
            {
                return new RoutedPropertyChangedEventArgs<double>(0, double.Parse(text, CultureInfo.InvariantCulture));
            }
            TypeConverter converter = TypeDescriptor.GetConverter(type);
            if (type == typeof(string) || (type != typeof(object) && converter.CanConvertFrom(typeof(string))))
            {
                return converter.ConvertFromInvariantString(text);
            }
            try
            {
                return Get(text);
            }
            catch (Exception) when (type == typeof(object))
            {
                return text;
            }
        }

        /// <summary>A value as one line: a command's state, a list's count, an object's simple properties.</summary>
        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            var command = value as ICommand;
            if (command != null)
            {
                return command.CanExecute(null) ? "enabled" : "disabled";
            }
            if (value is IEnumerable && !(value is string))
            {
                return ((IEnumerable)value).Cast<object>().Count() + " items";
            }
            string text = System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (text != value.GetType().ToString())
            {
                return text;
            }
            return "{ " + string.Join(", ", value.GetType().GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string) || p.PropertyType == typeof(TimeSpan)))
                .Select(p => p.Name + "=" + p.GetValue(value, null))) + " }";
        }

        private static void Say(string text)
        {
            Action<string> output = Host.Output;
            if (output != null)
            {
                output(text);
            }
        }
    }
}
