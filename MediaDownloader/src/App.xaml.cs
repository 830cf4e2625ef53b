using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using GalaSoft.MvvmLight.Threading;
using MediaDownloader.Application;
using MediaDownloader.Debug;
using MediaDownloader.Localization;
using MediaDownloader.ViewModel;
using MediaDownloader.UI.Controls;
using MediaDownloader.Http;
using SdkHelper;
using Serialization;

namespace MediaDownloader
{
    public partial class App
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Order matters: the dispatcher, serializer assemblies and frame are set up before the
            // language is restored and saved state is reloaded.
            Log.Trace("CALL App.ctor()"); 

            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Initialize the dispatcher
            DispatcherHelper.Initialize();

            // Prepare the serialization manager to work with MDI JSON
            SilverlightSerializer.RegisterSerializationAssembly(null);
            // Types from this assembly must be registered before any state restore deserializes
            // them.
            SilverlightSerializer.RegisterSerializationAssembly(Assembly.Load("MediaDownloader.Downloader"));

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Initialize all supported languages
            ViewModelLocator.SettingsStatic.RestorePreferredLanguage();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // Make disabling the idle detection explicit
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            // Both modes disabled so the screen does not lock and the app keeps running while
            // downloads proceed under the lock screen.
            PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;

            // Restore application state (possibly again but it gonna be initialized)
            ApplicationStateManager.Instance.Restore(RestoreType.PreviouslyExited);

            // Hook to http exceptions for sending them to log
            HttpUtil.Instance.HttpException += OnHttpException;
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            Log.Trace("CALL App.Application_Launching(object, LaunchingEventArgs)"); 
        }

        /// <summary>
        /// Code to execute when the application is activated (brought to foreground)
        /// This code will not execute when the application is first launched
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Details for the event.</param>
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            Log.Trace("CALL App.Application_Activated(object, ActivatedEventArgs)");

            // The licence may have changed while the app was in the background, e.g. after buying
            // through Buy.
            TrialExperienceHelper.Refresh();

            // When the instance was preserved the in-memory state is still there, yet it is
            // restored again here.
            if (e.IsApplicationInstancePreserved)
            {
                Log.Trace("Application restored");

                // Restore application state (in case of tombstoning or being dormant)
                ApplicationStateManager.Instance.Restore(RestoreType.Tombstoned);
            }
            else
            {
                Log.Trace("Cold start");
            }
        }

        /// <summary>
        /// Code to execute when the application is deactivated (sent to background)
        /// This code will not execute when the application is closing
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Details for the event.</param>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            Log.Trace("CALL App.Application_Deactivated(object, DeactivatedEventArgs)");

            // Persist application state (on dormant, tombstoning or before un-dormant)
            ApplicationStateManager.Instance.Save();
        }

        /// <summary>
        /// Code to execute when the application is closing (eg, user hit Back)
        /// This code will not execute when the application is deactivated
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Details for the event.</param>
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            Log.Trace("CALL App.Application_Closing(object, ClosingEventArgs)");

            HttpUtil.Instance.HttpException -= OnHttpException;

            // Save runs after the HTTP handler is detached so no late HTTP error reaches a closing
            // app.
            ApplicationStateManager.Instance.Save();
            ViewModelLocator.Cleanup();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            Log.Trace("CALL App.RootFrame_NavigationFailed(object, NavigationFailedEventArgs)");

            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into debugger
                Debugger.Break();
            }
        }

        /// <summary>
        /// Code to execute on Unhandled Exceptions
        /// </summary>
        /// <param name="sender">Sender of the unhandled exception.</param>
        /// <param name="e">Details for the unhandled exception.</param>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            Log.Trace("CALL App.Application_UnhandledException(object, ApplicationUnhandledExceptionEventArgs)");
            Log.Trace(e.ExceptionObject.Message);

            // Under the debugger the exception is left unhandled, so no log entry or bug report is
            // made.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
                return;
            }

            // Guarded because the same exception object can reach this handler again, and a
            // duplicate key would make Add throw.
            if (!e.ExceptionObject.Data.Contains("ConnectionType"))
                e.ExceptionObject.Data.Add("ConnectionType", ViewModelLocator.ApplicationStatic.ConnectionType.ToString());

            Log.Error(e.ExceptionObject);

            // Marking the exception handled keeps the app alive so the bug report prompt can be
            // shown.
            e.Handled = true;

            string title = Strings.UnexpectedError;
            string text = Strings.UnexpectedErrorWarning;
            var buttons = new List<string>(new[] { Strings.Yes, Strings.No });

            // Button 0 (Yes) is the default; only an OK result sends the report, so No or
            // dismissal sends nothing.
            XNAMessageBox.ShowAsync(title, text, buttons, 0, XNAMessageBoxIcon.Error, (result, state) =>
            {
                if (result == MessageBoxResult.OK)
                    ViewModelLocator.ApplicationStatic.SendBugReport();
            }, null);
        }

        private void OnHttpException(Exception exception)
        {
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The constructor calls this once; the flag makes a second call a no-op.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // The frame becomes the root visual only after the first navigation, which keeps the
            // splash screen up until then.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
