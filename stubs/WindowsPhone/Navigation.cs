// Stand-in for the Windows Phone platform: navigation event data.
using System;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }

        public bool IsNavigationInitiator { get; internal set; }
    }
}
