/*
 * Searches an audio API that requires an access token, which is kept with its expiry in isolated
 * storage settings. QuerySearch checks and stores its arguments, then takes one of three paths.
 * With no token it asks, by messenger, for the sign-in page. With an expired token it renews
 * through a WebBrowser. Otherwise it sends the request with ParseSearchResult as the callback.
 * OnReceiveVKAuthDetails handles sign-in replies from the messenger or from the browser handler,
 * saves the token, reruns the stored query and unregisters. Parsed entries are de-duplicated by
 * URL, trimmed, partly unescaped and cut to 64 characters.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using MediaDownloader.Application;
using MediaDownloader.Debug;
using MediaDownloader.Http;
using MediaDownloader.Localization;

namespace MediaDownloader.Search
{
    /// <summary>
    /// See http://vk.com/dev
    /// </summary>
    public class VKAudioSearch : BaseSearch
    {
        /// <summary>
        /// Requests a token with the audio scope and response_type=token, so the token comes back
        /// inside the redirect URL, which the Navigating handler in RequestAccessToken reads.
        /// </summary>
        private const string AuthUrl = @"https://oauth.vk.com/authorize?client_id=YOUR_VK_APP_ID&scope=audio&redirect_uri=http://oauth.vk.com/blank.html&display=touch&response_type=token";
        /// <summary>
        /// Placeholders are query, count, offset, token, so the caller's maxResults goes to count
        /// and startIndex less one to offset.
        /// </summary>
        private const string VKQueryUrlFormat = @"https://api.vk.com/method/audio.search.xml?q={0}&sort=2&count={1}&offset={2}&access_token={3}";
        /// <summary>
        /// The arguments of the last call are kept so that a query interrupted by sign-in can be
        /// rerun unchanged from OnReceiveVKAuthDetails.
        /// </summary>
        private string _query;
        private uint _startIndex;
        private uint _maxResults;
        /// <summary>
        /// Holds the browser made by the most recent RequestAccessToken; each call replaces it.
        /// </summary>
        private Microsoft.Phone.Controls.WebBrowser _webBrowser;

        /// <summary>
        /// Stored under a fixed settings key, so the token outlives this instance. An empty value
        /// sends QuerySearch to the sign-in page.
        /// </summary>
        private string AccessToken
        {
            get { return IsolatedStorageSettings.ApplicationSettings.GetOrDefault<string>("VKAccessToken"); }
            set { IsolatedStorageSettings.ApplicationSettings.Set("VKAccessToken", value); }
        }

        /// <summary>
        /// Set to the local time of sign-in plus expires_in seconds, and compared with DateTime.Now
        /// in QuerySearch.
        /// </summary>
        private DateTime AccessTokenExpiryDate
        {
            get { return IsolatedStorageSettings.ApplicationSettings.GetOrDefault<DateTime>("VKAccessTokenExpiryDate"); }
            set { IsolatedStorageSettings.ApplicationSettings.Set("VKAccessTokenExpiryDate", value); }
        }

        public VKAudioSearch()
        {
            // Registration is removed after each auth reply, and made again when the sign-in page
            // is asked for once more.
            Messenger.Default.Register<VKAuthDetails>(this, OnReceiveVKAuthDetails);
        }

        public override void QuerySearch(string query, uint startIndex, uint maxResults)
        {
            Log.Trace("CALL VKAudioSearch.QuerySearch(string, uint, uint)");

            if (string.IsNullOrWhiteSpace(query))
            {
                throw new ArgumentException("Not null, not empty, not white space", "query");
            }

            // startIndex counts from 1. A 0 would make the unsigned offset startIndex - 1 wrap
            // around to 4294967295.
            if (startIndex == 0)
            {
                throw new ArgumentException("1 is min value", "startIndex");
            }

            if (maxResults == 0)
            {
                throw new ArgumentException("1 is min value", "maxResults");
            }


            // The arguments are saved before the token checks, so every branch below, including
            // sign-in, leaves them ready for the rerun.
            _query = query;
            _startIndex = startIndex;
            _maxResults = maxResults;

            // Access token not exists
            if (string.IsNullOrEmpty(AccessToken))
            {
                // Navigating to the sign-in page ends this call; results come only after
                // OnReceiveVKAuthDetails reruns the query, so the instance listens for the reply,
                // once.
                Messenger.Default.Unregister<VKAuthDetails>(this, OnReceiveVKAuthDetails);
                // Removing before adding leaves this instance with one handler even if QuerySearch
                // runs several times before a reply arrives.
                Messenger.Default.Register<VKAuthDetails>(this, OnReceiveVKAuthDetails);
                // The page Uri is sent as a message rather than navigated here, so navigation is
                // left to whichever Messenger recipient handles Uri messages.
                Messenger.Default.Send(new Uri("/MediaDownloader;component/Pages/VKAuthPage.xaml", UriKind.Relative));
            }
                // Access token expire
            else if (DateTime.Now >= AccessTokenExpiryDate)
            {
                // No request is sent now. A successful renewal reaches OnReceiveVKAuthDetails,
                // which reruns the stored query.
                RequestAccessToken();
            }
                // Can run query with exist access token
            else
            {
                Query = query;
                query = WebUtility.UrlEncode(query);
                // startIndex counts from 1 and VK's offset from 0, so the offset is one less.
                var requestUrl = string.Format(VKQueryUrlFormat, query, maxResults, startIndex - 1, AccessToken);
                // For the query "a b", startIndex 21 and maxResults 20, the request carries q=a+b,
                // count=20 and offset=20, which is the second page of 20.
                HttpUtil.Instance.GetData(requestUrl, ParseSearchResult);
            }
        }

        protected override void ParseSearchResult(string result)
        {
            Log.Trace("CALL VKAudioSearch.ParseSearchResult(string)");

            // An empty reply is treated as a connection problem and reported as non-critical.
            if (string.IsNullOrEmpty(result))
            {
                RaiseSearchError(new MediaDownloaderSearchException(Strings.NetworkErrorCheckInternetConnection, _query, result, false));
                return;
            }

            // API failures arrive as XML that contains error_code. A substring test catches them
            // before any XML parsing.
            if (result.Contains("<error_code>"))
            {
                // Extract error_code
                var errorCode = Convert.ToInt32(result.JustAfter("<error_code>", "</error_code>"));
                switch (errorCode)
                {
                    //"<error_code>5</error_code>"
                    //"<error_msg>User authorization failed: invalid access_token (5).</error_msg>"
                    case 5:
                        // Code 5 means the token was rejected, so a new one is requested and no
                        // error is raised. RequestAccessToken creates a WebBrowser control, so it
                        // is posted to the UI dispatcher.
                        DispatcherHelper.UIDispatcher.BeginInvoke(RequestAccessToken);
                        break;

                    default:
                        // Extract error_msg
                        var errorMessage = result.JustAfter("<error_msg>", "</error_msg>");
                        // For any other code, the error_msg text becomes the message, and the
                        // exception is critical by default.
                        RaiseSearchError(new MediaDownloaderSearchException(errorMessage, _query, result));
                        break;
                }
                // Both error branches return here, so an error reply never reaches the parser
                // below.
                return;
            }

            try
            {
                var searchDocument = XDocument.Load(new StringReader(result));

                // Only audio elements with child elements become results. A missing duration makes
                // the uint cast throw, and a missing title or artist makes Trim below throw. In
                // either case the catch turns the whole reply into one error. Distinct keeps the
                // first entry for each URL.
                var results = searchDocument.Root.Elements("audio").Where(entry => entry.HasElements)
                    .Select(entry => new AudioSearchResult
                        {
                            Artist = (string) entry.Element("artist"),
                            Title = (string) entry.Element("title"),
                            Url = (string) entry.Element("url"),
                            Duration = (uint) entry.Element("duration")
                        })
                    .Distinct(new AudioSearchResultComparer())
                    .ToList();

                // Clean metatags
                foreach (var audioResult in results)
                {
                    // Example: a 70-character title becomes its first 64 characters plus "...", 67
                    // characters in all. Titles unescape only &amp;, while artists below also
                    // unescape &gt; and &lt;.
                    audioResult.Title = audioResult.Title.Trim().Replace("&amp;", "&");
                    if (audioResult.Title.Length > 64)
                    {
                        audioResult.Title = audioResult.Title.Substring(0, 64) + "...";
                    }

                    audioResult.Artist = audioResult.Artist.Trim().Replace("&amp;", "&").Replace("&gt;", ">").Replace("&lt;", "<");
                    if (audioResult.Artist.Length > 64)
                    {
                        audioResult.Artist = audioResult.Artist.Substring(0, 64) + "...";
                    }
                }

                RaiseSearchCompleted(results.Cast<SearchResult>());
            }
            catch (Exception e)
            {
                // Any load or mapping failure in the reply is reported as a critical error that
                // carries the query and the reply length.
                RaiseSearchError(new MediaDownloaderSearchException(e.Message, Query, result));
            }
        }


        /// <summary>
        /// Handles a sign-in reply from either the messenger or the browser handler. On success it
        /// saves the token and the expiry, for example expires_in 86400 puts the expiry one day
        /// ahead, and reruns the stored query. An empty description, or the user's refusal, counts
        /// as a cancel and raises a non-critical error with an empty message.
        /// </summary>
        private void OnReceiveVKAuthDetails(VKAuthDetails authDetails)
        {
            Log.Trace("CALL VKAudioSearch.OnReceiveVKAuthDetails(VKAuthDetails)");

            if (authDetails.Success)
            {
                AccessToken = authDetails.AccessToken;
                AccessTokenExpiryDate = DateTime.Now.AddSeconds(authDetails.AccessTokenExpiresIn);
                // With a token now saved, the rerun normally takes the request branch of
                // QuerySearch.
                QuerySearch(_query, _startIndex, _maxResults);
            }
            else if (string.IsNullOrEmpty(authDetails.ErrorDescription)
                     || authDetails.ErrorDescription == "User denied your request")
            {
                // No error, user simple cancels request
                RaiseSearchError(new MediaDownloaderSearchException(string.Empty, false));
            }
            else
            {
                // Any other sign-in failure passes its description on as a non-critical error.
                RaiseSearchError(new MediaDownloaderSearchException(authDetails.ErrorDescription, false));
            }

            // Unregistering runs on every outcome, so the registration for this reply ends here.
            Messenger.Default.Unregister<VKAuthDetails>(this, OnReceiveVKAuthDetails);
        }

        /// <summary>
        /// Builds a fresh WebBrowser and starts the sign-in flow. Navigating watches for a URL that
        /// contains access_token, and Navigated forwards each loaded page to the sign-in page as a
        /// Base64-encoded url parameter.
        /// </summary>
        private void RequestAccessToken()
        {
            Log.Trace("CALL VKAudioSearch.RequestAccessToken()");

            _webBrowser = new Microsoft.Phone.Controls.WebBrowser();

            _webBrowser.Navigating += (sender, args) =>
                {
                    var fullUrl = args.Uri.ToString();
                    Log.Trace(fullUrl.Contains("access_token") ? "Access token received" : fullUrl);

                    if (fullUrl.Contains("access_token"))
                    {
                        // Cancelling stops the browser from loading the redirect page once the
                        // token has been read from its URL.
                        args.Cancel = true;
                        var authDetails = new VKAuthDetails()
                            {
                                Success = true,
                                AccessToken = fullUrl.JustAfter("access_token=", "&"),
                                AccessTokenExpiresIn = Convert.ToInt32(fullUrl.JustAfter("expires_in=", "&")),
                                UserId = Convert.ToInt32(fullUrl.JustAfter("user_id="))
                            };
                        // Calls the handler directly rather than through the messenger, so the
                        // query rerun and the unregistering follow at once.
                        OnReceiveVKAuthDetails(authDetails);
                    }
                };

            _webBrowser.Navigated += (sender, args) =>
                {
                    Messenger.Default.Send(
                        new Uri(@"/MediaDownloader;component/Pages/VKAuthPage.xaml?url=" + args.Uri.ToString().ToBase64(), UriKind.Relative));
                };

            // Starting navigation here triggers the Navigating and Navigated handlers attached
            // above.
            _webBrowser.Navigate(new Uri(AuthUrl, UriKind.Absolute));
        }
    }

    /// <summary>
    /// Sign-in result filled in by RequestAccessToken or by any sender of VKAuthDetails messages.
    /// ErrorDescription is read only when Success is false.
    /// </summary>
    public struct VKAuthDetails
    {
        public bool Success;
        public int AccessTokenExpiresIn;
        public int UserId;
        public string AccessToken;
        public string ErrorDescription;
    }
}
