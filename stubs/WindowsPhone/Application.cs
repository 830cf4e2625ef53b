// Stand-in for the Windows Phone platform: the Silverlight Application object.
using System;

namespace System.Windows
{
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public partial class Application
    {
        private static Application _current;

        public Application()
        {
            _current = this;
        }

        public static Application Current
        {
            // If no Application was constructed, this stub makes a bare one on the first read, and
            // every later read returns that same one.
            get { return _current ?? (_current = new Application()); }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public object RootVisual { get; set; }

        /// <summary>The services App.xaml lists (PhoneApplicationService), made by LoadComponent.</summary>
        public System.Collections.IList ApplicationLifetimeObjects { get; } = new System.Collections.Generic.List<object>();

        public System.Windows.Interop.SilverlightHost Host { get; } = new System.Windows.Interop.SilverlightHost();

        /// <summary>Raises UnhandledException for an exception on the UI thread; true when a handler handled it.</summary>
        public static bool RaiseUnhandledException(Exception ex)
        {
            // In Silverlight the runtime raises UnhandledException itself for exceptions it
            // catches. In this stub nothing raises it until the host calls this method, and an
            // exception that no handler takes shows only as the false result.
            Application current = _current;
            EventHandler<ApplicationUnhandledExceptionEventArgs> handler = current == null ? null : current.UnhandledException;
            if (handler == null)
            {
                return false;
            }
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            handler(current, args);
            return args.Handled;
        }
    }
}
