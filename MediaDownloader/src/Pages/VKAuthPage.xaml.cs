/*
 * Hosts a web browser that runs the VK OAuth token sign-in and hands the outcome back through the
 * messenger. It starts at a Base64-encoded URL passed in the query string, or else at the fixed
 * authorize URL. Every browser navigation is inspected. A redirect that carries an error or an
 * access token is cancelled and parsed into the stored result, and then the page goes back, which
 * sends that result as the page is left.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using GalaSoft.MvvmLight.Messaging;
using MediaDownloader.Debug;
using MediaDownloader.Search;
using MediaDownloader.Application;

namespace MediaDownloader.Pages
{
	public partial class VKAuthPage
	{
        private const string AuthUrl = "https://oauth.vk.com/authorize?client_id=YOUR_VK_APP_ID&scope=audio&redirect_uri=http://oauth.vk.com/blank.html&display=touch&response_type=token";
        private const string RegisterUrl = "http://m.vk.com/join";

        /// <summary>
        /// Set once the registration form posts its join code and hash. The next ordinary
        /// navigation is then cancelled and sent to the authorize URL, so the new user returns to
        /// sign-in.
        /// </summary>
        private bool _registrationSubmitted;
        private VKAuthDetails _authResult;

        public VKAuthPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
	        
            // Load page
            if (NavigationContext.QueryString.ContainsKey("url") && !string.IsNullOrEmpty(NavigationContext.QueryString["url"]))
			    WebBrowser.Navigate(new Uri(NavigationContext.QueryString["url"].FromBase64()));
		    else
			    WebBrowser.Navigate(new Uri(AuthUrl, UriKind.Absolute));
	    }

        /// <summary>
        /// The result is sent only when this page starts the navigation away, such as the GoBack
        /// calls below; it can be null if no redirect was parsed.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (e.IsNavigationInitiator)
                Messenger.Default.Send(_authResult);

            base.OnNavigatedFrom(e);
        }

        private void WebBrowser_OnNavigating(object sender, NavigatingEventArgs e)
        {
            Log.Trace("CALL VKAuthPage.WebBrowser_OnNavigating(object, NavigatingEventArgs)");

            var uri = e.Uri.ToString();
            // Only the part before '#' is logged when a token is present, because the token
            // travels in the URL fragment.
            Log.Trace(uri.Contains("access_token") ? uri.Split('#')[0] : uri);

            if (uri.Contains("error_description"))
            {
                // User denied application access
                _authResult = new VKAuthDetails { ErrorDescription = uri.JustAfter("error_description=").Replace('+', ' ') };

                // Cancelling stops the browser from loading the redirect page before the page goes
                // back.
                e.Cancel = true;
                NavigationService.GoBack();
            }
            else if (uri.Contains("access_token"))
            {
                // User granted application access and received an access token
                _authResult = new VKAuthDetails { Success = true, AccessToken = uri.JustAfter("access_token=", "&"), AccessTokenExpiresIn = Convert.ToInt32(uri.JustAfter("expires_in=", "&")), UserId = Convert.ToInt32(uri.JustAfter("user_id=")) };

                e.Cancel = true;
                NavigationService.GoBack();
            }
            else if (uri.Contains("join_code=") && uri.Contains("join_hash="))
            {
                // Send register data
                _registrationSubmitted = true;
            }
            else if (_registrationSubmitted)
            {
                e.Cancel = true;
                _registrationSubmitted = false;
                ((WebBrowser) sender).Navigate(new Uri(AuthUrl));
            }
        }

        private void RegisterAtVKButton_OnClick(object sender, RoutedEventArgs e)
        {
            WebBrowser.Navigate(new Uri(RegisterUrl));
        }
    }
}
