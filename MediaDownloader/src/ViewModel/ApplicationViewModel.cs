/*
 * Holds application-wide state for the views: flags kept in IsolatedStorageSettings (age check,
 * first start, one-time notices, remaining trial time), the current network connection, the trial
 * license, and commands that open mail, review and purchase tasks. Network status flows one way.
 * An address change, or the first read of IsNetworkConnectionEstablished, queues
 * DetermineNetworkConnection on the thread pool, which posts the result to the UI dispatcher and
 * sets IsNetworkConnectionEstablished. That setter raises NetworkStateChanged, which the instance
 * handles itself in OnNetworkStateChanged. When online during a trial, that handler asks
 * LicenseHelper for the remaining time; OnTrialTimeLeftReceived then stores it, marks expiry and
 * refreshes the enabled state of download and search commands on other view models.
 */
using System;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using MediaDownloader.Application;
using MediaDownloader.Debug;
using MediaDownloader.Localization;
using MediaDownloader.UI.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Tasks;
using SdkHelper;

// ReSharper disable CheckNamespace
namespace MediaDownloader.ViewModel
{
    public class ApplicationViewModel : MediaDownloaderViewModelBase
    {
        #region Nested types

        public delegate void NetworkChangedEventHandler(bool connected);

        #endregion

        #region Constants

        public const string MediaDownloaderSupportEmail = "support@mail.example";
        public const string MediaDownloaderTrackingUrlFormat = "http://tracking.example/tracking?version={0}";
        public const string MediaDownloaderClientUsbIp = "192.168.55.100";

        #endregion

        #region Fields

        /// <summary>
        /// Backing delegate for NetworkStateChanged. It is written only through the
        /// compare-and-swap loops in the event accessors and is read directly by the
        /// IsNetworkConnectionEstablished setter.
        /// </summary>
        private NetworkChangedEventHandler _networkStateChanged;
        /// <summary>
        /// Static, so tracking goes out at most once per process however many instances exist;
        /// SendTracking sets it.
        /// </summary>
        public static bool TrackingSent;
        private readonly object _lockObj = new object();
        private readonly string _bugReportSubject;
        private readonly string _suggestAFeatureSubject;
        private readonly string _version;
        private readonly bool _isFirstStart;
        /// <summary>
        /// Null until the first read of IsNetworkConnectionEstablished, which is what starts the
        /// real connection check.
        /// </summary>
        private bool? _isNetworkConnectionEstablished;
        private bool _isTrialPeriodExpired;
        /// <summary>
        /// Static, so the trial-expired prompt appears at most once per process even if several
        /// trial-time answers arrive.
        /// </summary>
        private static bool _trialExpiredMessageShown;
        private TimeSpan _trialTimeLeft;
        private RelayCommand _verifyAgeCommand;
        private RelayCommand _sendBugReportCommand;
        private RelayCommand _suggestAFeatureCommand;
        private RelayCommand _rateAppCommand;
        private RelayCommand _emailUsCommand;
        private RelayCommand _buyCommand;

        #endregion

        #region Events

        public event NetworkChangedEventHandler NetworkStateChanged
        {
            add
            {
                // Lock-free add: combine the handler into a snapshot and publish it only if the
                // field still holds that snapshot. If another thread swapped the field in between,
                // CompareExchange returns the newer value and the loop retries with it, so no
                // concurrent subscription is lost.
                var currentHandler = _networkStateChanged;
                NetworkChangedEventHandler oldHandler;
                do
                {
                    oldHandler = currentHandler;
                    var newHandler = (NetworkChangedEventHandler) Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _networkStateChanged, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
            remove
            {
                // Same retry loop as add, but using Delegate.Remove; removing a handler that isn't
                // subscribed leaves the list unchanged.
                var currentHandler = _networkStateChanged;
                NetworkChangedEventHandler oldHandler;
                do
                {
                    oldHandler = currentHandler;
                    var newHandler = (NetworkChangedEventHandler) Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _networkStateChanged, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
        }

        #endregion

        #region Public properties

        public string ApplicationName
        {
            get { return "Media Downloader"; }
        }

        public bool IsDebugMode
        {
            get
            {
                return false;
            }
        }

        public string Version
        {
            get { return _version; }
        }

        public bool IsAgeVerified
        {
            // A missing key reads as false, so age counts as unverified until VerifyAge stores an
            // answer.
            get { return IsolatedStorageSettings.ApplicationSettings.Contains("IsAgeVerified") && IsolatedStorageSettings.ApplicationSettings.Get<bool>("IsAgeVerified"); }
            set
            {
                IsolatedStorageSettings.ApplicationSettings.Set("IsAgeVerified", value);
                RaisePropertyChanged("IsAgeVerified");
            }
        }

        public bool IsFirstStart
        {
            get { return _isFirstStart; }
        }

        public bool IsNotSupportedNetworkNoticeShown
        {
            // Only the key's presence matters, not its stored value.
            get { return IsolatedStorageSettings.ApplicationSettings.Contains("IsNotSupportedNetworkNoticeShown"); }
            set
            {
                // Any assignment, true or false, adds the key once, and nothing here removes it.
                // After the first set, the getter therefore stays true.
                if (IsolatedStorageSettings.ApplicationSettings.Contains("IsNotSupportedNetworkNoticeShown"))
                {
                    return;
                }
                IsolatedStorageSettings.ApplicationSettings.Add("IsNotSupportedNetworkNoticeShown", true);
            }
        }

        public NetworkInterfaceType ConnectionType
        {
            get; private set;
        }

        public bool ConnectedTo2G
        {
            get
            {
                // Each of these flags compares against one exact interface type, so a type not
                // listed here makes all four false.
                return ConnectionType == NetworkInterfaceType.MobileBroadbandGsm;
            }
        }

        public bool ConnectedTo3G
        {
            get
            {
                return ConnectionType == NetworkInterfaceType.MobileBroadbandCdma;
            }
        }

        public bool ConnectedToWiFi
        {
            get
            {
                return ConnectionType == NetworkInterfaceType.Wireless80211;
            }
        }

        public bool ConnectedToEthernet
        {
            get
            {
                return ConnectionType == NetworkInterfaceType.Ethernet;
            }
        }

        public bool IsTrial
        {
            get { return TrialExperienceHelper.IsTrial; }
        }

        public TimeSpan TrialTimeLeft
        {
            get { return _trialTimeLeft; }
            set
            {
                _trialTimeLeft = value;
                // Every assignment is persisted, so the last known remaining time survives
                // restarts and seeds the constructor.
                IsolatedStorageSettings.ApplicationSettings.Set("TrialTimeLeft", value);
                RaisePropertyChanged("TrialTimeLeft");
            }
        }

        public bool IsTrialPeriodExpired
        {
            get { return _isTrialPeriodExpired; }
            set
            {
                if (_isTrialPeriodExpired == value)
                {
                    return;
                }
                _isTrialPeriodExpired = value;
                RaisePropertyChanged("IsTrialPeriodExpired");
            }
        }

        public bool IsNetworkConnectionEstablished
        {
            get
            {
                Log.Trace("GET ApplicationViewModel.IsNetworkConnectionEstablished");
                // The first read starts the real check on a pool thread and returns true
                // optimistically until DetermineNetworkConnection posts the actual result.
                if (!_isNetworkConnectionEstablished.HasValue)
                {
                    ThreadPool.QueueUserWorkItem(DetermineNetworkConnection);
                    _isNetworkConnectionEstablished = true;
                }
                return _isNetworkConnectionEstablished.Value;
            }
            set
            {
                // There is no equality check: each assignment, even of the same value, raises the
                // notification and the event. OnNetworkStateChanged therefore runs after every
                // network re-check.
                _isNetworkConnectionEstablished = value;
                RaisePropertyChanged("IsNetworkConnectionEstablished");
                if (_networkStateChanged != null)
                    _networkStateChanged.Invoke(value);
            }
        }

        #endregion

        #region Constructors & destructors

        public ApplicationViewModel()
        {
            // In the designer, persisted state and event subscriptions are skipped, which leaves
            // the version and mail subjects null.
            if (IsInDesignMode)
            {
                return;
            }
            _version = GetVersionNumber();
            _bugReportSubject = string.Format("Bug report ({0})", _version);
            _suggestAFeatureSubject = string.Format("Suggest a feature ({0})", _version);
            // First start means the key has never been written. Adding it right away makes every
            // later construction see false.
            _isFirstStart = !IsolatedStorageSettings.ApplicationSettings.Contains("IsFirstStart");
            if (_isFirstStart)
            {
                IsolatedStorageSettings.ApplicationSettings.Add("IsFirstStart", true);
            }
            // With no stored value, the trial begins with three days; a stored time of zero or
            // less counts as expired.
            _trialTimeLeft = IsolatedStorageSettings.ApplicationSettings.GetOrDefault("TrialTimeLeft", TimeSpan.FromDays(3));
            _isTrialPeriodExpired = _trialTimeLeft <= TimeSpan.Zero;
            // Address changes trigger a re-check, state changes feed OnNetworkStateChanged, and
            // license changes refresh command states.
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChange;
            NetworkStateChanged += OnNetworkStateChanged;
            TrialExperienceHelper.LicenseChanged += OnLicenseChanged;
        }

        #endregion

        #region Commands

        public RelayCommand VerifyAgeCommand
        {
            get { return _verifyAgeCommand ?? (_verifyAgeCommand = new RelayCommand(OnVerifyAge)); }
        }

        public RelayCommand SendBugReportCommand
        {
            get { return _sendBugReportCommand ?? (_sendBugReportCommand = new RelayCommand(OnSendBugReport)); }
        }

        public RelayCommand SuggestAFeatureCommand
        {
            get { return _suggestAFeatureCommand ?? (_suggestAFeatureCommand = new RelayCommand(OnSuggestAFeature)); }
        }

        public RelayCommand RateAppCommand
        {
            get { return _rateAppCommand ?? (_rateAppCommand = new RelayCommand(OnRateApp)); }
        }

        public RelayCommand EmailUsCommand
        {
            get { return _emailUsCommand ?? (_emailUsCommand = new RelayCommand(OnEmailUs)); }
        }

        public RelayCommand BuyCommand
        {
            // This command can execute only while IsTrial is true.
            get { return _buyCommand ?? (_buyCommand = new RelayCommand(TrialExperienceHelper.Buy, () => IsTrial)); }
        }

        #endregion

        #region Private command methods

        private void OnVerifyAge()
        {
            VerifyAge();
        }

        private void OnSendBugReport()
        {
            SendBugReport();
        }

        private void OnSuggestAFeature()
        {
            SuggestAFeature();
        }

        private void OnRateApp()
        {
            new MarketplaceReviewTask().Show();
        }

        private void OnEmailUs()
        {
            var mail = new EmailComposeTask
                           {
                               To = MediaDownloaderSupportEmail,
                               Subject = "Media Downloader"
                           };
            mail.Show();
        }

        #endregion

        #region Private methods

        internal void VerifyAge()
        {
            string caption = MediaDownloader.Localization.Strings.AgeVerification;
            string message = MediaDownloader.Localization.Strings.AreYouOldEnough;
            var buttons = new[]
                              {
                                  MediaDownloader.Localization.Strings.YesImOldEnough,
                                  MediaDownloader.Localization.Strings.NoImNotOldEnough
                              };

            // Any result other than OK, including dismissing the box, stores false. The callback
            // is posted to the UI dispatcher because setting IsAgeVerified raises a property
            // change for bound views.
            XNAMessageBox.ShowAsync(caption, message, buttons, 1, XNAMessageBoxIcon.Adult, (result, state) => DispatcherHelper.UIDispatcher.BeginInvoke(() => IsAgeVerified = (result == MessageBoxResult.OK)), null);
        }

        internal void SendBugReport()
        {
            var mail = new EmailComposeTask
                           {
                               To = MediaDownloaderSupportEmail,
                               Subject = _bugReportSubject,
                               Body = string.Format("{0}{0}{1}", Environment.NewLine, Log.GetErrorLog())
                           };
            mail.Show();
        }

        internal void SuggestAFeature()
        {
            var mail = new EmailComposeTask
                           {
                               To = MediaDownloaderSupportEmail,
                               Subject = _suggestAFeatureSubject
                           };
            mail.Show();
        }

        private static string GetVersionNumber()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The assembly full name has the form "Name, Version=X, Culture=...,
            // PublicKeyToken=...". Its second comma part is " Version=X", and splitting that on
            // '=' yields "X". This relies on Version being the second component.
            string[] nameParts = assembly.FullName.Split(',');
            return nameParts[1].Split('=')[1];
        }

        public void SendTracking()
        {
            // The static flag limits this to once per process; the flag is set after Navigate
            // whether or not the page loads.
            if (!TrackingSent)
            {
                var browser = new WebBrowser
                                  {
                                      IsScriptEnabled = true
                                  };
                // The version from the assembly name fills the {0} slot of the tracking URL
                // format.
                browser.Navigate(new Uri(string.Format(MediaDownloaderTrackingUrlFormat, Version), UriKind.Absolute));
                TrackingSent = true;
            }
        }

        internal bool IsUnlockedAccordingToLicense()
        {
            // Unlocked with a full license, or with a trial whose period hasn't expired. Expiry is
            // read from the static locator instance rather than from this object.
            return TrialExperienceHelper.IsFull || (TrialExperienceHelper.IsTrial && !ViewModelLocator.ApplicationStatic.IsTrialPeriodExpired);
        }

        private void DetermineNetworkConnection(object state)
        {
            Log.Trace("CALL ApplicationViewModel.DetermineNetworkConnection(object)");
            // Runs on a pool thread so the query stays off the UI thread. The lock keeps
            // overlapping checks, started by quick successive address changes, from interleaving
            // their read and post.
            lock (_lockObj)
            {
                ConnectionType = Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType;
                // Any type other than None counts as connected. Without an initialized UI
                // dispatcher, the result is dropped and the flag keeps its previous value.
                if (DispatcherHelper.UIDispatcher != null)
                    DispatcherHelper.UIDispatcher.BeginInvoke(() => IsNetworkConnectionEstablished = ConnectionType != NetworkInterfaceType.None);
            }
        }

        internal void OnLicenseChanged()
        {
            // After a license change, IsTrial and the can-execute state of every license-dependent
            // command are refreshed.
            RaisePropertyChanged("IsTrial");
            ViewModelLocator.ActivityStatic.AddNewDownloadCommand.RaiseCanExecuteChanged();
            ViewModelLocator.ActivityStatic.AddNewYouTubeAudioDownloadCommand.RaiseCanExecuteChanged();
            ViewModelLocator.SearchStatic.ExpandSearchBoxCommand.RaiseCanExecuteChanged();
        }

        private void OnNetworkStateChanged(bool connected)
        {
            if (connected)
            {
                if (IsTrial)
                {
                    // Online during a trial, the remaining time is requested using the device
                    // identity; the answer arrives in OnTrialTimeLeftReceived.
                    LicenseHelper.QueryTrialTimeLeft(DeviceHelper.DeviceID, DeviceHelper.DeviceName, DeviceHelper.DeviceManufacturer, OnTrialTimeLeftReceived);
                }
            }
            else // OFFLINE
            {
                // The offline warning is shown once for the life of the installation. The marker
                // key is stored with an empty value because only its presence is checked.
                if (!IsolatedStorageSettings.ApplicationSettings.Contains("OfflineNotificationShown"))
                {
                    var buttons = new[] { MediaDownloader.Localization.Strings.Ok };
                    XNAMessageBox.ShowAsync(MediaDownloader.Localization.Strings.OfflineMode, MediaDownloader.Localization.Strings.OfflineModeWarning, buttons, 0, XNAMessageBoxIcon.Warning, null, null);
                    IsolatedStorageSettings.ApplicationSettings.Add("OfflineNotificationShown", string.Empty);
                }
            }
        }

        private void OnNetworkAddressChange(object sender, EventArgs e)
        {
            Log.Trace("EVENT ApplicationViewModel.OnNetworkAddressChange");
            ThreadPool.QueueUserWorkItem(DetermineNetworkConnection);
        }

        private void OnTrialTimeLeftReceived(TimeSpan timeLeft)
        {
            // TimeSpan.MinValue is taken as "no answer", so the stored time and expiry flag stay
            // as they were.
            if (timeLeft == TimeSpan.MinValue)
            {
                return;
            }
            // The work is posted to the UI dispatcher because it raises property changes and
            // command can-execute events.
            DispatcherHelper.UIDispatcher.BeginInvoke(() =>
                {
                    // Expiry is set before the commands are refreshed, so their can-execute checks
                    // see the new state. For example, zero or minus one hour marks the trial
                    // expired, while two hours leaves it unlocked.
                    IsTrialPeriodExpired = timeLeft <= TimeSpan.Zero;
                    TrialTimeLeft = timeLeft;
                    ViewModelLocator.ActivityStatic.AddNewDownloadCommand.RaiseCanExecuteChanged();
                    ViewModelLocator.ActivityStatic.AddNewYouTubeAudioDownloadCommand.RaiseCanExecuteChanged();
                    ViewModelLocator.SearchStatic.ExpandSearchBoxCommand.RaiseCanExecuteChanged();
                    if (IsTrialPeriodExpired && !_trialExpiredMessageShown)
                    {
                        XNAMessageBox.ShowAsync(ApplicationName, MediaDownloader.Localization.Strings.TrialPeriodExpiredMessage, new[] { MediaDownloader.Localization.Strings.Buy, MediaDownloader.Localization.Strings.Cancel }, 0, XNAMessageBoxIcon.Warning, (result, o) =>
                        {
                            // OK corresponds to the first button, Buy, and runs the purchase
                            // command; Cancel does nothing.
                            if (result == MessageBoxResult.OK)
                            {
                                BuyCommand.Execute(null);
                            }
                        }, null);
                        _trialExpiredMessageShown = true;
                    }
                });
        }

        #endregion
    }
}
