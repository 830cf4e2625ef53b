// Stand-in for the Windows Phone platform: the WebBrowser control. It renders nothing; it fetches
// each page over HTTP (through the system proxy) and follows redirects itself, one by one, raising
// Navigating (cancellable) for each address and Navigated for the page it ends on, on the UI thread.
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public class WebBrowser
    {
        public event EventHandler<NavigatingEventArgs> Navigating;

        public event EventHandler<NavigationEventArgs> Navigated;

        public bool IsScriptEnabled { get; set; }

        public void Navigate(Uri uri)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => Go(uri));
        }

        private void Go(Uri uri)
        {
            var args = new NavigatingEventArgs(uri);
            EventHandler<NavigatingEventArgs> navigating = Navigating;
            if (navigating != null)
            {
                navigating(this, args);
            }
            if (args.Cancel)
            {
                return;
            }
            Task.Run(async () =>
                {
                    Uri next = null;
                    try
                    {
                        using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                        using (HttpResponseMessage response = await client.GetAsync(uri))
                        {
                            int status = (int)response.StatusCode;
                            if (status >= 300 && status < 400 && response.Headers.Location != null)
                            {
                                next = new Uri(uri, response.Headers.Location);
                            }
                        }
                    }
                    catch (HttpRequestException)
                    {
                        // The phone shows its own error page; nothing is raised for it here.
                        return;
                    }
                    if (next != null)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() => Go(next));
                    }
                    else
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                EventHandler<NavigationEventArgs> navigated = Navigated;
                                if (navigated != null)
                                {
                                    navigated(this, new NavigationEventArgs(uri));
                                }
                            });
                    }
                });
        }
    }
}
