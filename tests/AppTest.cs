using System;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MediaDownloader.Application;
using MediaDownloader.Client;
using MediaDownloader.Notifications;
using MediaDownloader.ViewModel;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Net.NetworkInformation;
using NetworkInterface = Microsoft.Phone.Net.NetworkInformation.NetworkInterface;
using PhoneHost;
using WindowsPhone;
using Xunit;

namespace MediaDownloader.Tests
{
    /// <summary>
    /// The app started as README's start command starts it (PhoneHost's start routine), in this process.
    /// Each start is a new run: what a new process would not remember (its statics) is forgotten.
    /// </summary>
    public abstract class AppTest : PhoneTest, IClassFixture<ServicesFixture>
    {
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        private readonly CultureInfo _uiCulture = CultureInfo.CurrentUICulture;

        protected static ViewModelLocator Locator
        {
            get { return Phone.Locator; }
        }

        /// <summary>
        /// Starts the app and runs the UI thread until the start page is shown and the app has told its
        /// view models the connection, as a user sees it before typing (the news answered or the offline text shown).
        /// </summary>
        protected static void Start()
        {
            Messenger.Reset();
            ApplicationViewModel.TrackingSent = false;
            // Nor have the news provider and the PC client, made once a process, any listener or news yet.
            typeof(NotificationsProvider).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            foreach (var name in new[] { "Connected", "Disconnected", "ConnectionFailed" })
            {
                typeof(MediaDownloaderClient).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MediaDownloaderClient.Instance, null);
            }
            Phone.Start();
            RunUntil(() => Phone.Page is MainPage && Locator.Application.ConnectionType == NetworkInterface.NetworkInterfaceType &&
                           (Locator.Home.NotificationsStatus != null || Locator.Home.HasNewNotifications));
        }

        /// <summary>Closes the app (back on its first page); the view models it had are gone with the process.</summary>
        protected static void Close()
        {
            // The Downloaded list saves itself on the pool after each change: that ends before the app and its store go.
            SpinWait.SpinUntil(() => ThreadPool.PendingWorkItemCount == 0, TimeSpan.FromSeconds(5));
            Thread.Sleep(100);
            lock (typeof(DownloadedViewModel).GetField("Locker", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
            {
            }
            var preserved = new IPreservable[] { ViewModelLocator.HomeStatic, ViewModelLocator.ActivityStatic, ViewModelLocator.DownloadedStatic };
            Phone.Close();
            foreach (IPreservable preservable in preserved)
            {
                preservable.RemoveFromStateManager();
            }
            // Nor does anything of it still listen to the phone's network changes.
            typeof(NetworkChange).GetField("NetworkAddressChanged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The settings in memory go with the process: the next run reads them from the file.
            string root = IsolatedStorageFile.Root;
            IsolatedStorageFile.Root = root + "-gone";
            IsolatedStorageSettings.ApplicationSettings.Clear();
            IsolatedStorageFile.Root = root;
        }

        protected static void Restart()
        {
            Close();
            Start();
        }

        protected static int CountShown(string text)
        {
            lock (Host.Shown)
            {
                return Host.Shown.Count(line => line.Contains(text));
            }
        }

        public override void Dispose()
        {
            if (Phone.App != null && !Phone.IsClosed)
            {
                Close();
            }
            // A new process has no App, and the phone's settings are its own again.
            new System.Windows.Application();
            BackgroundAudioPlayer.AgentType = null;
            NetworkInterface.NetworkInterfaceType = NetworkInterfaceType.Wireless80211;
            CultureInfo.CurrentCulture = _culture;
            CultureInfo.CurrentUICulture = _uiCulture;
            base.Dispose();
        }
    }
}
