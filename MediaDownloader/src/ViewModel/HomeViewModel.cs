/*
 * Backs the home pivot page. It derives video and audio download statistics from the
 * downloaded-items view model, keeps the stored notifications plus the batch just received, and
 * drives connecting to and disconnecting from the PC client. The constructor subscribes to
 * network-state, notification and client-connection events. When the network comes up it asks the
 * notifications provider for messages newer than a per-language watermark, and
 * OnNotificationsReceived puts them at the top of Notifications. Client events are marshalled onto
 * the UI dispatcher before touching bindings or showing prompts. As an IPreservable, RestoreState
 * fills _notifications, which OnNotificationsReceived inserts into, and SaveState writes that list
 * back to isolated storage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Coding4Fun.Phone.Controls;

using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

using MediaDownloader.Client;
using MediaDownloader.Debug;
using MediaDownloader.Localization;
using MediaDownloader.Notifications;
using MediaDownloader.Application;
using MediaDownloader.UI.Controls;
using MediaDownloader.UI.Controls.Converters;

namespace MediaDownloader.ViewModel
{
	public class HomeViewModel : MediaDownloaderViewModelBase, IPreservable
	{		
		/// <summary>
		/// Counts are recomputed from the downloaded list on every read; bindings only see new
		/// values when UpdateStatistics raises their change notifications.
		/// </summary>
		public int VideosDownloadedCount
		{
			get { return ViewModelLocator.DownloadedStatic.Downloads.Count(download => download.IsVideo); }
		}
		public int AudiosDownloadedCount
		{
			get { return ViewModelLocator.DownloadedStatic.Downloads.Count(download => download.IsAudio); }
		}
		/// <summary>
		/// Sums BytesDownloadTotal over video downloads and formats it with
		/// LongToSizeConverter.ConvertNoFloat; with no videos the sum is 0.
		/// </summary>
		public string VideosDownloadedSize
		{
			get
			{
				var bytes = ViewModelLocator.DownloadedStatic.Downloads.Where(download => download.IsVideo).Sum(download => download.BytesDownloadTotal);
				return LongToSizeConverter.ConvertNoFloat(bytes, false);
			}
		}
		public string AudiosDownloadedSize
		{
			get
			{
				var bytes = ViewModelLocator.DownloadedStatic.Downloads.Where(download => download.IsAudio).Sum(download => download.BytesDownloadTotal);
				return LongToSizeConverter.ConvertNoFloat(bytes, false);
			}
		}
		/// <summary>
		/// Mirrors whether the client singleton is started; the connect and disconnect handlers
		/// raise its change notification.
		/// </summary>
		public bool IsConnectedToPCClient
		{
			get { return MediaDownloaderClient.Instance.IsStarted; }
		}

	    public List<Notification> NewNotifications
		{
			get { return _newNotifications; }
			set
			{
				_newNotifications = value;
				RaisePropertyChanged("NewNotifications");
			}
		}
		public List<Notification> Notifications
		{
			get { return _notifications; }
			set
			{
				_notifications = value;
				RaisePropertyChanged("Notifications");
			}
		}
	    public bool IsNotificationsLoading
	    {
	        get { return _isNotificationsLoading; }
	        set
	        {
	            if (_isNotificationsLoading == value)
	                return;

	            _isNotificationsLoading = value;
	            RaisePropertyChanged("IsNotificationsLoading");
	        }
	    }
	    public string NotificationsStatus
		{
			get { return _notificationsStatus; }
			set
			{
				if (_notificationsStatus == value)
					return;

				_notificationsStatus = value;
				RaisePropertyChanged("NotificationsStatus");
			}
		}
		/// <summary>
		/// The setting key ends with _notificationsLanguageCode, so each language keeps its own
		/// watermark. With nothing stored, the getter falls back to one month before now, so the
		/// first load requests roughly the last month of messages.
		/// </summary>
		public DateTime LastNotificationCreationDate
		{
			get
			{
                if (IsolatedStorageSettings.ApplicationSettings.Contains("LastNotificationCreationDate_" + _notificationsLanguageCode))
                {
                    return IsolatedStorageSettings.ApplicationSettings.Get<DateTime>(
                        "LastNotificationCreationDate_" + _notificationsLanguageCode);
                }
                else
                {
			        return DateTime.Now.AddMonths(-1);
			    }
			}
			set
			{
				// Compares against the getter, so the stored value or the fallback is what counts
				// as unchanged, and no write happens in that case.
				if (LastNotificationCreationDate == value)
					return;

				IsolatedStorageSettings.ApplicationSettings.Set(
					"LastNotificationCreationDate_" + _notificationsLanguageCode, value);
			}
		}
		public bool HasNewNotifications
		{
			get { return _hasNewNotifications; }
			// NewNotificationsCount is raised here too, because the badge text is read together
			// with this flag.
			set
			{
				_hasNewNotifications = value;
				RaisePropertyChanged("HasNewNotifications");
				RaisePropertyChanged("NewNotificationsCount");
			}
		}
		/// <summary>
		/// Gives an invariant-culture count such as "3" for three new messages, or an empty string
		/// while NewNotifications has never been set.
		/// </summary>
		public string NewNotificationsCount
		{
			get
			{
                if (NewNotifications == null)
					return String.Empty;
				return NewNotifications.Count.ToString(CultureInfo.InvariantCulture);
			}
		}

        private List<Notification> _newNotifications;
        private List<Notification> _notifications;
        private bool _hasNewNotifications;
        /// <summary>
        /// Starts true, so the page shows loading until the network handler or the provider reports
        /// back.
        /// </summary>
        private bool _isNotificationsLoading = true;
        private string _notificationsStatus;
        /// <summary>
        /// Set from the selected culture just before a load. Until then it is empty, so
        /// LastNotificationCreationDate and SaveState build their keys and file names with an empty
        /// suffix.
        /// </summary>
        private string _notificationsLanguageCode = String.Empty;

	    /// <summary>
	    /// In design mode it returns before any subscription or state-manager registration.
	    /// Otherwise it registers with ApplicationStateManager last, so RestoreState and SaveState
	    /// can be invoked on this instance.
	    /// </summary>
	    public HomeViewModel()
		{
			if (IsInDesignMode) 
				return;

            ViewModelLocator.ApplicationStatic.NetworkStateChanged += OnNetworkStateChanged;
            NotificationsProvider.Instance.NotificationsReceived += OnNotificationsReceived;

		    MediaDownloaderClient.Instance.Connected += OnConnectedToPCClient;
            MediaDownloaderClient.Instance.Disconnected += OnDisconnectedFromPCClient;
            MediaDownloaderClient.Instance.ConnectionFailed += OnFailedConnectToClient;

            AddToStateManager();
		}		

		private RelayCommand _videoTileTapCommand;
		/// <summary>
		/// Each command is created on first access and then cached, so every binding gets the same
		/// instance.
		/// </summary>
		public RelayCommand VideoTileTapCommand
		{
			get
			{
				return _videoTileTapCommand ?? (_videoTileTapCommand = new RelayCommand(OnVideoTileTap));
			}
		}
		private RelayCommand _audioTileTapCommand;
		public RelayCommand AudioTileTapCommand
		{
			get
			{
				return _audioTileTapCommand ?? (_audioTileTapCommand = new RelayCommand(OnAudioTileTap));
			}
		}
		private RelayCommand _aboutCommand;
		public RelayCommand AboutCommand
		{
			get
			{
				return _aboutCommand ?? (_aboutCommand = new RelayCommand(OnAbout));
			}
		}
		private RelayCommand _settingsCommand;
		public RelayCommand SettingsCommand
		{
			get
			{
				return _settingsCommand ?? (_settingsCommand = new RelayCommand(OnSettings));
			}
		}
		private RelayCommand _showNotificationsCommand;
		public RelayCommand ShowNotificationsCommand
		{
			get
			{
				return _showNotificationsCommand ?? (_showNotificationsCommand = new RelayCommand(OnShowNotifications));
			}
		}
		private RelayCommand _connectToPCCommand;
		public RelayCommand ConnectToPCCommand
		{
		    get { return _connectToPCCommand ?? (_connectToPCCommand = new RelayCommand(OnConnectToPC)); }
		}
		private RelayCommand _disconnectFromPCCommand;
		public RelayCommand DisconnectFromPCCommand
		{
		    get { return _disconnectFromPCCommand ?? (_disconnectFromPCCommand = new RelayCommand(OnDisconnectFromPC)); }
		}
        private RelayCommand _helpCommand;
        public RelayCommand HelpCommand
        {
            get { return _helpCommand ?? (_helpCommand = new RelayCommand(OnHelp)); }
        }

		/// <summary>
		/// Filters the downloaded list to videos and switches the main pivot to index 2. In
		/// MainViewModel, that setter can also show the first-start tip for index 2.
		/// </summary>
		private void OnVideoTileTap()
		{
			ViewModelLocator.DownloadedStatic.DownloadsListFilter = DownloadsListFilter.Video;
			ViewModelLocator.MainStatic.PivotSelectedIndex = 2;
		}
		private void OnAudioTileTap()
		{
			ViewModelLocator.DownloadedStatic.DownloadsListFilter = DownloadsListFilter.Audio;
			ViewModelLocator.MainStatic.PivotSelectedIndex = 2;
		}
		private void OnAbout()
		{
			// Navigation is requested by sending a relative page Uri over the default messenger,
			// not by navigating directly.
			Messenger.Default.Send<Uri>(new Uri("/Pages/About.xaml", UriKind.Relative));
		}
		private void OnSettings()
		{
			Messenger.Default.Send<Uri>(new Uri("/Pages/Settings.xaml", UriKind.Relative));
		}
		private void OnShowNotifications()
		{
			Messenger.Default.Send<Uri>(new Uri("/Pages/Notifications.xaml", UriKind.Relative));
		}
        private void OnHelp()
	    {
	        Messenger.Default.Send<Uri>(new Uri("/Pages/Help.xaml", UriKind.Relative));
	    }
	    /// <summary>
	    /// Picks the client address from the connection type. On Ethernet it uses the fixed USB
	    /// address; on Wi-Fi it uses a saved address or asks the user for one; with neither, it
	    /// only shows a warning toast. IsBusy is set before each Start and cleared by the connected
	    /// or failed handlers.
	    /// </summary>
	    private void OnConnectToPC()
		{
		    if (ViewModelLocator.ApplicationStatic.ConnectedToEthernet)
		    {
		        ViewModelLocator.MainStatic.IsBusy = true;
		        MediaDownloaderClient.Start(ApplicationViewModel.MediaDownloaderClientUsbIp);
		    }
		    else if (ViewModelLocator.ApplicationStatic.ConnectedToWiFi)
		    {
		        // "MDClientIP" is written by OnConnectedToPCClient after a successful non-USB
		        // connection, so later Wi-Fi connects skip the prompt.
		        if (IsolatedStorageSettings.ApplicationSettings.Contains("MDClientIP"))
		        {
		            ViewModelLocator.MainStatic.IsBusy = true;
		            MediaDownloaderClient.Start(IsolatedStorageSettings.ApplicationSettings["MDClientIP"] as string);
		        }
		        else
		        {
		            var scope = new InputScope();
		            // A numeric input scope gives the user a number keyboard for typing an IP
		            // address.
		            scope.Names.Add(new InputScopeName {NameValue = InputScopeNameValue.Number});

		            InputPrompt inputPrompt = new InputPrompt
		                                      {                                
		                                          Title = Strings.ConnectToPCClient2,
		                                          Value = Strings.EnterClientIPAddressHere,
                                                  InputScope = scope
		                                      };

		            inputPrompt.Completed += delegate(object sender, PopUpEventArgs<string, PopUpResult> args)
		            {
		                // Cancelled or empty input starts nothing and leaves IsBusy unchanged.
		                if (!String.IsNullOrEmpty(args.Result))
		                {
		                    ViewModelLocator.MainStatic.IsBusy = true;
		                    MediaDownloaderClient.Start(args.Result);
		                }
		            };
		            inputPrompt.Show();
		        }
		    }
		    else
		    {
		        ToastPrompt toastPrompt = new ToastPrompt
		        {
		            TextWrapping = TextWrapping.Wrap,
		            Message = Strings.ConnectionFailedToPCClientWarning,
		            MillisecondsUntilHidden = 6500
		        };
		        toastPrompt.Show();
		    }
		}
		private void OnDisconnectFromPC()
		{
            MediaDownloaderClient.Instance.Stop();
		}

	    /// <summary>
	    /// When online with no load in progress, it either starts the first load or, if one has
	    /// already finished, tidies the status text. Tracking is sent on every transition to
	    /// connected. When offline, it stops the loading indicator and shows the no-internet
	    /// status.
	    /// </summary>
	    private void OnNetworkStateChanged(bool connected)
	    {
            if (connected)
            {
                if (!NotificationsProvider.Instance.IsLoading)
                {
                    if (!NotificationsProvider.Instance.AlreadyLoaded)
                    {
                        IsNotificationsLoading = true;
                        NotificationsStatus = null;
                        // The language code is captured before reading
                        // LastNotificationCreationDate, so the watermark read and the load both
                        // use the current culture.
                        _notificationsLanguageCode = ViewModelLocator.SettingsStatic.SelectedCulture.CultureCode;

                        NotificationsProvider.Instance.LoadNotifications(LastNotificationCreationDate,
                            _notificationsLanguageCode);
                    }
                    else
                    {
                        // Order matters: a stale no-internet status is cleared first and then
                        // replaced with NoNewMessages only if nothing new arrived. With new
                        // notifications, the status stays empty.
                        if (NotificationsStatus == Strings.NoInternetAccess)
                        {
                            NotificationsStatus = String.Empty;
                        }
                        if (!HasNewNotifications)
                        {
                            NotificationsStatus = Strings.NoNewMessages;
                        }
                    }
                }
                ViewModelLocator.ApplicationStatic.SendTracking();
            }
            else
            {
                IsNotificationsLoading = false;
                NotificationsStatus = Strings.NoInternetAccess;
            }
       }
	    private void OnNotificationsReceived(List<Notification> notifications)
        {
            IsNotificationsLoading = false;
            // A null list means the provider failed, which is distinct from an empty list meaning
            // there is nothing new.
            if (notifications == null)
            {
                NotificationsStatus = Strings.UnableToReceiveNotifications;
            }
            else
            {
                NewNotifications = new List<Notification>(from n in notifications
                                                          orderby n.CreationDate descending
                                                          select n);
                if (NewNotifications.HasItems())
                {
                    // After the descending sort, the first item is the newest. For example, with
                    // creation times T1 < T2 the order is T2, T1, so T2 is stored and the next
                    // load asks for messages after T2.
                    LastNotificationCreationDate = NewNotifications.First().CreationDate;
		            // Inserting at index 0 keeps the newest on top. Notifications must already be
		            // non-null here, which RestoreState provides.
		            Notifications.InsertRange(0, NewNotifications);
                    HasNewNotifications = true;
                }
                else
                {
                    NotificationsStatus = Strings.NoNewMessages;
                }
            }
        }

	    /// <summary>
	    /// Runs on the UI dispatcher. It clears busy and saves the hostname unless it is the USB
	    /// address, so Wi-Fi reconnects can skip the IP prompt. It then refreshes
	    /// IsConnectedToPCClient and shows a two-second toast.
	    /// </summary>
	    private void OnConnectedToPCClient(object sender, EventArgs e)
	    {
	        DispatcherHelper.UIDispatcher.BeginInvoke(() =>
	        {
	            ViewModelLocator.MainStatic.IsBusy = false;

	            if (MediaDownloaderClient.Instance.Hostname != ApplicationViewModel.MediaDownloaderClientUsbIp)
	            {
	                IsolatedStorageSettings.ApplicationSettings.Set(
	                    "MDClientIP", MediaDownloaderClient.Instance.Hostname);
	            }

	            RaisePropertyChanged("IsConnectedToPCClient");

	            var toastPrompt = new ToastPrompt
                {
                    Message = String.Format(Strings.ConnectedTo, MediaDownloaderClient.Instance.Hostname),
                    MillisecondsUntilHidden = 2000
                };
	            toastPrompt.Show();
	        });
	    }
	    private void OnDisconnectedFromPCClient(object sender, EventArgs e)
	    {
	        DispatcherHelper.UIDispatcher.BeginInvoke(() =>
	        {
	            RaisePropertyChanged("IsConnectedToPCClient");

	            var toastPrompt = new ToastPrompt
	            {
	                Message = String.Format(Strings.DisconnectedFrom, MediaDownloaderClient.Instance.Hostname),
	                MillisecondsUntilHidden = 2000
	            };
	            toastPrompt.Show();
	        });
	    }
	    /// <summary>
	    /// After a failed attempt to a typed or saved address, it reopens the IP prompt so the user
	    /// can retry with another address. For the USB address it only shows a warning toast,
	    /// because there is nothing to enter.
	    /// </summary>
	    private void OnFailedConnectToClient(object sender, EventArgs e)
	    {
	        DispatcherHelper.UIDispatcher.BeginInvoke(() =>
	        {
	            ViewModelLocator.MainStatic.IsBusy = false;
	            if (MediaDownloaderClient.Instance.Hostname != ApplicationViewModel.MediaDownloaderClientUsbIp)
	            {
                    var scope = new InputScope();
                    scope.Names.Add(new InputScopeName { NameValue = InputScopeNameValue.Number });

	                InputPrompt inputPrompt = new InputPrompt
	                                          {
	                                              Title = Strings.FailedToConnect,
	                                              Value = Strings.EnterIPOrRunClient,
                                                  InputScope = scope
                                              };
	                inputPrompt.Completed += delegate(object s, PopUpEventArgs<string, PopUpResult> args)
	                {
	                    if (!String.IsNullOrEmpty(args.Result))
	                    {
	                        ViewModelLocator.MainStatic.IsBusy = true;
	                        MediaDownloaderClient.Start(args.Result);
	                    }
	                };
	                inputPrompt.Show();
	            }
	            else
	            {
	                ToastPrompt toastPrompt = new ToastPrompt
	                {
	                    TextWrapping = TextWrapping.Wrap,
	                    Message = Strings.FailedToConnectToClientWarning,
	                    MillisecondsUntilHidden = 3500
	                };
	                toastPrompt.Show();
	            }
	        });
	    }

		/// <summary>
		/// These statistics have no backing fields, so code that changes the downloaded list must
		/// call this to refresh the bound counts and sizes.
		/// </summary>
		public void UpdateStatistics()
		{
			RaisePropertyChanged("VideosDownloadedCount");
			RaisePropertyChanged("VideosDownloadedSize");
            RaisePropertyChanged("AudiosDownloadedCount");
            RaisePropertyChanged("AudiosDownloadedSize");
		}

        #region IPreservable Members

        /// <summary>
        /// Serialization is requested only when new notifications arrived in this run. Writes to
        /// the setter are ignored.
        /// </summary>
        public bool NeedToSerialize
        {
            get
            {
                return _hasNewNotifications;
            }
            set
            {
            }
        }

        public RestoreType RestoreAppliesToAction
        {
            get
            {
                return RestoreType.Undefined;
            }
        }

        public void AddToStateManager()
        {
            ApplicationStateManager.Instance.AddObject(this);
        }

        public void RemoveFromStateManager()
        {
            ApplicationStateManager.Instance.RemoveObject(this);
        }

        /// <summary>
        /// Reads Data\Notifications_&lt;culture&gt;.xml for the currently selected culture. A
        /// missing file or a failed deserialize yields an empty list rather than leaving
        /// _notifications unset.
        /// </summary>
        public void RestoreState()
        {
            Log.Trace("CALL HomeViewModel.RestoreState()");
            using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoFile.FileExists(String.Format(@"Data\Notifications_{0}.xml", 
                    ViewModelLocator.SettingsStatic.SelectedCulture.CultureCode)))
                {
                    using (IsolatedStorageFileStream stream = isoFile.OpenFile(String.Format(@"Data\Notifications_{0}.xml", 
                        ViewModelLocator.SettingsStatic.SelectedCulture.CultureCode), FileMode.Open))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = 
                            new System.Xml.Serialization.XmlSerializer(typeof(List<Notification>));

                        try
                        {
                            _notifications = (List<Notification>)serializer.Deserialize(stream);
                        }
                        catch (Exception)
                        {
                            _notifications = new List<Notification>();
                        }
                    }
                }
                else 
                {
                    _notifications = new List<Notification>();
                }
            }
        }

        /// <summary>
        /// Creates Data if needed and overwrites the file through FileMode.Create. IsNew flags are
        /// cleared on the in-memory items before writing, so the saved notifications come back as
        /// already seen.
        /// </summary>
        public void SaveState()
        {
            Log.Trace("CALL HomeViewModel.SaveState()");
            using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isoFile.DirectoryExists("Data"))
                {
                    isoFile.CreateDirectory("Data");
                }

                using (IsolatedStorageFileStream stream = isoFile.OpenFile(
                    String.Format(@"Data\Notifications_{0}.xml", _notificationsLanguageCode), FileMode.Create))
                {
                    System.Xml.Serialization.XmlSerializer serializer = 
                        new System.Xml.Serialization.XmlSerializer(typeof(List<Notification>));

                    foreach (Notification notification in Notifications.Where(n => n.IsNew))
                    {
                        notification.IsNew = false;
                    }
                    serializer.Serialize(stream, Notifications);
                }
            }
        }

        #endregion
	}
}
