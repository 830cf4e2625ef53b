/*
 * Runs paged searches for the search page, against VKAudioSearch in audio mode or YouTubeSearch in
 * video mode, and collects the hits in an observable list that the page binds to. A new query
 * clears the list and records PreviousQuery, while a next-results request appends a page that
 * starts after the results already listed. Completion and error events are handled on the UI
 * dispatcher, and results count only when the sender is still the search held in _search. In audio
 * mode the results also become the background-audio playlist file, written at once or marked for
 * later through the base class's LastPlaylistModifier and UpdatePlaylistFlag, and a timer tick
 * keeps the selected track in step with the player. Network changes re-check whether the search
 * box may open and pick the page size.
 */
namespace MediaDownloader.ViewModel
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml.Serialization;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;

    using Microsoft.Phone.BackgroundAudio;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Net.NetworkInformation;
    using Microsoft.Phone.Tasks;

    using Coding4Fun.Phone.Controls;

    using Newtonsoft.Json;

    using MediaDownloader.Application;
    using MediaDownloader.Debug;
    using MediaDownloader.Downloader;
    using MediaDownloader.Downloader.Providers;
    using MediaDownloader.Downloader.Types;
    using MediaDownloader.Localization;
    using MediaDownloader.Messages;
    using MediaDownloader.Search;
    using MediaDownloader.UI.Controls;

    using AudioTrack = MediaDownloader.Application.AudioTrack;
    using MediaDownloaderSearchException = MediaDownloader.Search.MediaDownloaderSearchException;
    using XNAMessageBox = MediaDownloader.UI.Controls.XNAMessageBox;
    #endregion

    /// <summary>
    /// A view model for the search page.
    /// </summary>
    public class SearchViewModel : AudioPlayerViewModel
    {
        #region Other Members

        /// <summary>
        /// Page size used on Ethernet, Wi-Fi and CDMA connections, and the starting value of
        /// _maxResults.
        /// </summary>
        private const uint MaxResults = 20;

        /// <summary>
        /// Search results.
        /// </summary>
        private ObservableCollection<SearchResult> _results;

        /// <summary>
        /// The last search sent: held until it answers, as the sign-in reply reaches a VK search only
        /// through the messenger, which holds it weakly.
        /// </summary>
        private BaseSearch _search;

        /// <summary>
        /// Previous query.
        /// </summary>
        private string _previousQuery;

        /// <summary>
        /// Is search result visible?
        /// </summary>
        private bool _isSearchResultForCaptionVisible;

        /// <summary>
        /// Does search text box have focus?
        /// </summary>
        private bool _searchTextBoxHasFocus;

        /// <summary>
        /// Is search mode in audio mode.
        /// </summary>
        private bool _isAudioMode;

        #endregion

        /// <summary>
        /// Query search text box.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Previous query.
        /// </summary>
        public string PreviousQuery { get { return _previousQuery; } set { _previousQuery = value; RaisePropertyChanged("PreviousQuery"); } }

        /// <summary>
        /// Search results.
        /// </summary>
        public ObservableCollection<SearchResult> Results { get { return _results ?? (_results = new ObservableCollection<SearchResult>()); } }

        /// <summary>
        /// Is search result visible?
        /// </summary>
        public bool IsSearchResultForCaptionVisible { get { return _isSearchResultForCaptionVisible; }
            // Raises PropertyChanged only on a real change, so repeated assignments from focus and
            // search handlers cause no extra binding updates.
            set
            {
                if (_isSearchResultForCaptionVisible == value) return;

                _isSearchResultForCaptionVisible = value;
                RaisePropertyChanged("IsSearchResultForCaptionVisible");
            } }

        /// <summary>
        /// Is search mode in audio mode.
        /// </summary>
        public bool IsAudioMode
        {
            get
            {
                return _isAudioMode;
            }
            set
            {
                // Switching between audio and video search discards everything tied to the old
                // mode, the search still under way too. Old results would be the wrong item type
                // for the new mode, and UpdatePlaylist casts every result to AudioSearchResult.
                // Clearing PreviousQuery makes the next Enter run a fresh search even when the text
                // is unchanged.
                _isAudioMode = value;
                _search = null;
                ViewModelLocator.MainStatic.IsBusy = false;
                RaisePropertyChanged("IsAudioMode");
                IsolatedStorageSettings.ApplicationSettings.Set("IsSearchInAudioMode", _isAudioMode);
                IsSearchResultForCaptionVisible = false;
                PreviousQuery = string.Empty;
                Results.Clear();
                QueryForNextResultsCommand.RaiseCanExecuteChanged();
            }
        }


        /// <summary>
        /// Get the index to the next next result
        /// </summary>
        private uint StartIndex
        {
            get
            {
                // The index is 1-based and follows the listed results: with 20 results listed the
                // next page starts at 21, and after Search clears the list it starts at 1.
                return (uint)(Results.Count() + 1);
            }
        }

        /// <summary>
        /// Results requested per page: 10 after a switch to a GSM connection and MaxResults (20)
        /// after a switch to Ethernet, Wi-Fi or CDMA. Any other connection type keeps the last
        /// value.
        /// </summary>
        private uint _maxResults = MaxResults;

        /// <summary>
        /// Initializes a new instance of the SearchViewModel class.
        /// </summary>
        public SearchViewModel()
        {
            // The designer gets an instance with no timer or network subscriptions and no stored
            // mode.
            if (IsInDesignMode)
            {
                return;
            }

            AudioPlayerTimer.Tick += OnAudioPlayerTimerTick;
            ViewModelLocator.ApplicationStatic.NetworkStateChanged += OnNetworkStateChanged;
            // Writing the field instead of IsAudioMode restores the saved mode without running the
            // setter, which would clear the results and write the setting back.
            _isAudioMode = IsolatedStorageSettings.ApplicationSettings.GetOrDefault<bool>("IsSearchInAudioMode");
        }

        #region Commands

        private RelayCommand<KeyEventArgs> _queryTextBoxKeyDownCommand;
        /// <summary>
        /// Query text box key down command.
        /// </summary>
        public RelayCommand<KeyEventArgs> QueryTextBoxKeyDownCommand { get { return _queryTextBoxKeyDownCommand ?? (_queryTextBoxKeyDownCommand = new RelayCommand<KeyEventArgs>(OnQueryTextBoxKeyDown)); } }

        /// <summary>
        /// Fetching more is offered only when results exist and the search box is unfocused. Focus
        /// changes, mode switches, completions and errors all call RaiseCanExecuteChanged so the
        /// button follows these conditions.
        /// </summary>
        private RelayCommand _queryForNextResultsCommand;
        /// <summary>
        /// Query for next results command.
        /// </summary>
        public RelayCommand QueryForNextResultsCommand { get { return _queryForNextResultsCommand ?? (_queryForNextResultsCommand = new RelayCommand(OnQueryForNextResults, () => Results.HasItems() && !_searchTextBoxHasFocus)); } }

        private RelayCommand<SearchResult> _downloadResultCommand;
        /// <summary>
        /// Download result command.
        /// </summary>
        public RelayCommand<SearchResult> DownloadResultCommand { get { return _downloadResultCommand ?? (_downloadResultCommand = new RelayCommand<SearchResult>(OnDownloadResult)); } }

        private RelayCommand<SearchResult> _openResultInBrowserCommand;
        /// <summary>
        /// Open result in browser command.
        /// </summary>
        public RelayCommand<SearchResult> OpenResultInBrowserCommand { get { return _openResultInBrowserCommand ?? (_openResultInBrowserCommand = new RelayCommand<SearchResult>(OnOpenResultInBrowser)); } }

        /// <summary>
        /// The search box may open only while a network connection exists and the app is either
        /// fully licensed or in a trial that has not expired. Only network changes re-check this
        /// condition in this view model.
        /// </summary>
        private RelayCommand _expandSearchBoxCommand;
        /// <summary>
        /// Expand search box command.
        /// </summary>
        public RelayCommand ExpandSearchBoxCommand { get { return _expandSearchBoxCommand ?? (_expandSearchBoxCommand = new RelayCommand(OnExpandSearchBox, () => ViewModelLocator.ApplicationStatic.IsNetworkConnectionEstablished && (SdkHelper.TrialExperienceHelper.IsFull || (SdkHelper.TrialExperienceHelper.IsTrial && !ViewModelLocator.ApplicationStatic.IsTrialPeriodExpired)))); } }

        private RelayCommand _searchBoxGotFocusCommand;
        /// <summary>
        /// Search box got focus command.
        /// </summary>
        public RelayCommand SearchBoxGotFocusCommand { get { return _searchBoxGotFocusCommand ?? (_searchBoxGotFocusCommand = new RelayCommand(OnSearchBoxGotFocus)); } }

        private RelayCommand _searchBoxLostFocusCommand;
        /// <summary>
        /// Search box lost focus command.
        /// </summary>
        public RelayCommand SearchBoxLostFocusCommand { get { return _searchBoxLostFocusCommand ?? (_searchBoxLostFocusCommand = new RelayCommand(OnSearchBoxLostFocus)); } }

        /// <summary>
        /// Playback starts on a thread-pool thread, so the command returns at once and does not
        /// hold the UI thread while PlayPause runs.
        /// </summary>
        private RelayCommand<AudioSearchResult> _listenAudioOnlineCommand;
        /// <summary>
        /// Listen search audio online result.
        /// </summary>
        public RelayCommand<AudioSearchResult> ListenAudioOnlineCommand { get { return _listenAudioOnlineCommand ?? (_listenAudioOnlineCommand = new RelayCommand<AudioSearchResult>(audioSearchResult => System.Threading.ThreadPool.QueueUserWorkItem(state => OnListenAudioOnline(audioSearchResult)))); } }

        private RelayCommand<SearchResult> _watchFoundVideoOnlineCommand;
        /// <summary>
        /// Watch video that is a result of search query.
        /// </summary>
        public RelayCommand<SearchResult> WatchFoundVideoOnlineCommand { get { return _watchFoundVideoOnlineCommand ?? (_watchFoundVideoOnlineCommand = new RelayCommand<SearchResult>(OnWatchFoundVideoOnline)); } }

        private RelayCommand<SearchResult> _downloadYouTubeAudioCommand;
        /// <summary>
        /// Download YouTube audio.
        /// </summary>
        public RelayCommand<SearchResult> DownloadYouTubeAudioCommand { get { return _downloadYouTubeAudioCommand ?? (_downloadYouTubeAudioCommand = new RelayCommand<SearchResult>(OnDownloadYouTubeAudio)); } }

        #endregion

        private void OnQueryTextBoxKeyDown(KeyEventArgs keyEventArgs)
        {
            // Only Enter acts. Other keys go on to the text box untouched.
            if (keyEventArgs.Key.Equals(Key.Enter))
            {
                // A changed query starts a new search, which also dismisses the keyboard. An
                // unchanged one only dismisses the keyboard, so the same results are not requested
                // again.
                if (Query != PreviousQuery)
                {
                    Search();
                    return;
                }

                Messenger.Default.Send(new DismissSIPOnSearchMessage());
            }
        }

        private void OnQueryForNextResults()
        {
            // Appends the next page for the query whose results are listed (the text box's, when a
            // failed request has cleared PreviousQuery). Unlike Search, it neither clears Results
            // nor updates PreviousQuery, so StartIndex continues from the results already listed.
            var query = string.IsNullOrEmpty(PreviousQuery) ? Query : PreviousQuery;
            // Nothing is requested when neither the listed query nor the typed text has content,
            // for example after a failed search when the box is empty.
            if (string.IsNullOrWhiteSpace(query))
            {
                return;
            }

            BaseSearch search;
            if (IsAudioMode)
            {
                search = new VKAudioSearch();
            }
            else
            {
                search = new YouTubeSearch();
            }

            // Storing the search before it runs makes it the only one whose completion
            // OnSearchCompleted accepts, and keeps it alive until it answers.
            _search = search;
            search.SearchCompleted += OnSearchCompleted;
            search.SearchError += OnSearchError;
            search.QuerySearch(query, StartIndex, _maxResults);
            // Set after the request starts. OnSearchCompleted and OnSearchError clear the flag on
            // the UI dispatcher.
            ViewModelLocator.MainStatic.IsBusy = true;
        }

        private void OnDownloadResult(SearchResult result)
        {
            // An audio hit already carries its stream address, so it is queued with the artist,
            // the title and one compressed audio link at the result URL. Any other result is
            // handed over by URL alone.
            if (result is AudioSearchResult)
            {
                ViewModelLocator.ActivityStatic.AddActiveDownload(
                    result.Url,
                    new AudioInfo
                    {
                        Artist = ((AudioSearchResult)result).Artist,
                        Title = result.Title,
                        SourceUrl = result.Url,
                        Links =
                            new[]
                            {
                                new AudioLink(
                                    result.Url, AudioStreamType.Compressed)
                            }
                    });
                return;
            }

            ViewModelLocator.ActivityStatic.AddActiveDownload(result.Url);
        }

        private void OnDownloadYouTubeAudio(SearchResult result)
        {
            ViewModelLocator.ActivityStatic.AddYouTubeAudioDownload(result.Url);
        }

        private void OnOpenResultInBrowser(SearchResult result)
        {
            // Uri's string constructor accepts only an absolute URI, so a malformed result URL
            // throws here and the browser does not open.
            var webBrowserTask = new WebBrowserTask { Uri = new Uri(result.Url) };
            webBrowserTask.Show();
        }

        private void OnExpandSearchBox()
        {
            // While the box has focus the button acts like Enter: an unchanged query only
            // dismisses the keyboard, and a changed one runs a new search.
            if (_searchTextBoxHasFocus && Query == PreviousQuery)
            {
                Messenger.Default.Send(new DismissSIPOnSearchMessage());
                return;
            }

            if (_searchTextBoxHasFocus && Query != PreviousQuery)
            {
                Search();
                return;
            }

            // An unfocused box is opened instead, and the results caption is hidden while it is
            // open.
            IsSearchResultForCaptionVisible = false;
            Messenger.Default.Send(new ExpandSearchBoxMessage());
        }

        private void OnSearchBoxGotFocus()
        {
            _searchTextBoxHasFocus = true;
            QueryForNextResultsCommand.RaiseCanExecuteChanged();
        }

        private void OnSearchBoxLostFocus()
        {
            _searchTextBoxHasFocus = false;
            // Closing the box shows the results caption only when there are results to caption.
            IsSearchResultForCaptionVisible = _results.HasItems();
            QueryForNextResultsCommand.RaiseCanExecuteChanged();

            Messenger.Default.Send(new CollapseSearchBoxMessage());
        }

        private void OnListenAudioOnline(AudioSearchResult audioSearchResult)
        {
            // Runs on a thread-pool thread, as queued by ListenAudioOnlineCommand.
            PlayPause(audioSearchResult);
        }

        private void OnWatchFoundVideoOnline(SearchResult searchResult)
        {
            Log.Trace("CALL SearchViewModel.OnWatchFoundVideoOnline(SearchResult)");
            ViewModelLocator.MainStatic.IsBusy = true;
            string realUrl;
            // The provider is chosen from the result URL, and it fetches the stream list
            // asynchronously into the callback below.
            DownloadProvider downloadProvider = DownloadManager.GetProviderForUrl(searchResult.Url, out realUrl);
            downloadProvider.ReceiveMediaInfo(
                searchResult.Url,
                mediaInfo =>
                    {
                        // The callback may run off the UI thread, so the busy flag is cleared
                        // through the dispatcher before checking the outcome. When retrieval fails
                        // the user is told so.
                        DispatcherHelper.UIDispatcher.BeginInvoke(() => ViewModelLocator.MainStatic.IsBusy = false);
                        if (mediaInfo.Exception != null)
                        {
                            DispatcherHelper.UIDispatcher.BeginInvoke(() => new ToastPrompt { TextWrapping = TextWrapping.Wrap, Message = Strings.NetworkErrorMessage, MillisecondsUntilHidden = 5000 }.Show());
                            return;
                        }

                        // On Wi-Fi or Ethernet the first non-DASH video stream whose
                        // VideoStreamQuality is exactly 1000 is tried first.
                        if (ViewModelLocator.ApplicationStatic.ConnectedToWiFi || ViewModelLocator.ApplicationStatic.ConnectedToEthernet)
                        {
                            MediaLink mediaLink = mediaInfo.Links.Where(link => link.IsVideoLink).Cast<VideoLink>().
                                FirstOrDefault(
                                    link =>
                                    link.VideoStreamQuality == 1000 && link.StreamType == VideoStreamType.Video && !link.IsDash);
                            if (mediaLink != null)
                            {
                                Play(new Uri(mediaLink.Url, UriKind.Absolute));
                                return;
                            }
                        }

                        {
                            // On other connections, or when no such stream exists, the last
                            // non-DASH video stream with VideoStreamQuality of 100 or less is
                            // used. Of streams listed at 36, 18 and 1000, for example, it picks
                            // 18.
                            MediaLink mediaLink = mediaInfo.Links.Where(link => link.IsVideoLink).Cast<VideoLink>().
                                LastOrDefault(
                                    link =>
                                    link.VideoStreamQuality <= 100 && link.StreamType == VideoStreamType.Video && !link.IsDash);
                            if (mediaLink != null)
                            {
                                Play(new Uri(mediaLink.Url, UriKind.Absolute));
                                return;
                            }
                        }

                        // Reached only when neither rule found a stream, and the user is told that
                        // nothing can be played.
                        DispatcherHelper.UIDispatcher.BeginInvoke(() =>
                        {
                            var toastPrompt = new ToastPrompt
                            {
                                TextWrapping = TextWrapping.Wrap,
                                Message = Strings.NoSuitableStreamsForPlaying,
                                MillisecondsUntilHidden = 5000
                            };
                            toastPrompt.Show();
                        });
                    });
        }

        private void Search()
        {
            // An empty or whitespace query leaves the current results and PreviousQuery untouched.
            if (string.IsNullOrWhiteSpace(Query))
            {
                return;
            }

            // Clearing before the request resets StartIndex to 1 and disables the next-results
            // command until new results arrive.
            if (Results.HasItems())
            {
                Results.Clear();
                QueryForNextResultsCommand.RaiseCanExecuteChanged();
            }

            // Recorded before the request, so Enter with the same text does nothing while the
            // search is under way, and next-results requests reuse this text.
            PreviousQuery = Query;

            BaseSearch search;
            if (IsAudioMode)
            {
                search = new VKAudioSearch();
            }
            else
            {
                search = new YouTubeSearch();
            }

            _search = search;
            search.SearchCompleted += OnSearchCompleted;
            search.SearchError += OnSearchError;
            // Page size comes from _maxResults, which reflects the connection type at the last
            // network change.
            search.QuerySearch(Query, StartIndex, _maxResults);
            Messenger.Default.Send(new DismissSIPOnSearchMessage());
            ViewModelLocator.MainStatic.IsBusy = true;
        }

        private void Play(Uri location)
        {
            // Background audio is closed before the full-screen player starts, and both view
            // models are told that neither one owns the media queue any more.
            BackgroundAudioPlayer.Instance.Close();
            ViewModelLocator.DownloadedStatic.MediaQueueOwnerChanged();
            ViewModelLocator.SearchStatic.MediaQueueOwnerChanged();
            var mediaPlayerLauncher = new MediaPlayerLauncher { Media = location };
            // A failure to launch the player is caught and ignored, so the stream-choice callback
            // simply ends without a message.
            try
            {
                mediaPlayerLauncher.Show();
            }
            catch (Exception)
            {
                
            }
        }

        private void OnSearchCompleted(object sender, IEnumerable<SearchResult> results)
        {
            DispatcherHelper.UIDispatcher.BeginInvoke(() =>
            {
                // A search that a newer one or a mode switch has replaced adds nothing.
                if (sender != _search)
                {
                    return;
                }

                // Audio results are added only when no listed result has the same URL, so a track
                // that appears again on a later page is skipped. Video results are added as they
                // come.
                if (IsAudioMode)
                {
                    foreach (SearchResult searchResult in results)
                    {
                        if (Results.All(result => result.Url != searchResult.Url))
                        {
                            Results.Add(searchResult);
                        }
                    }
                }
                else
                {
                    foreach (SearchResult searchResult in results)
                    {
                        Results.Add(searchResult);
                    }
                }

                // In audio mode the playlist file is rewritten at once when this view model wrote
                // it last. Otherwise UpdatePlaylistFlag marks it stale, and NeedToUpdatePlaylist
                // reports this so the base class can rewrite it later.
                if(IsAudioMode)
                {
                    if (this.LastPlaylistModifier == LastPlaylistModifier.Search)
                    {
                        UpdatePlaylist();
                    }
                    else
                    {
                        UpdatePlaylistFlag = true;
                    }
                }

                // The command's condition changes once results exist, so the next-results button
                // is re-checked before the busy indicator clears.
                QueryForNextResultsCommand.RaiseCanExecuteChanged();
                ViewModelLocator.MainStatic.IsBusy = false;
                IsSearchResultForCaptionVisible = true;
            });
        }

        private void OnSearchError(object sender, MediaDownloaderSearchException exception)
        {
            Log.Trace("CALL SearchViewModel.OnSearchError(object, MediaDownloaderSearchException)");
            // Critical errors show a dialog with OK and a button that sends a report. Non-critical
            // errors show their message only when it is not empty, and otherwise no dialog
            // appears.
            if (exception.IsCritical)
            {
                XNAMessageBox.ShowAsync(Strings.SearchFailed,
                                        Strings.SearchFailedWarning,
                                        new List<string>
                                        {
                                            Strings.Ok, 
                                            Strings.SendReport
                                        },
                                        0, XNAMessageBoxIcon.Error,
                                        (result, state) =>
                                        {
                                            // The report button comes back as Cancel. The
                                            // connection type is added to the exception's Data
                                            // before the exception is formatted into an email
                                            // body.
                                            if (result == MessageBoxResult.Cancel)
                                            {
                                                exception.Data.Add("ConnectionType", ViewModelLocator.ApplicationStatic.ConnectionType.ToString());
                                                var emailComposeTask = new EmailComposeTask
                                                {
                                                    To = "reports@mail.example",
                                                    Subject = string.Format("Search error ({0})", ViewModelLocator.ApplicationStatic.Version),
                                                    Body = Log.FormatException(exception) + Environment.NewLine
                                                };
                                                emailComposeTask.Show();
                                            }
                                        });
            }
            else if (!string.IsNullOrEmpty(exception.Message))
            {
                XNAMessageBox.ShowAsync(Strings.SearchFailed,
                                        exception.Message,
                                        new List<string>
                                        {
                                            Strings.Ok
                                        },
                                        0, XNAMessageBoxIcon.Error);
            }

            // Clearing the field without raising PropertyChanged makes the next Enter repeat the
            // failed query, and makes next-results requests use the text box.
            _previousQuery = string.Empty;

            // The UI updates go through the dispatcher because this handler may be called off the
            // UI thread.
            DispatcherHelper.UIDispatcher.BeginInvoke(() =>
            {
                QueryForNextResultsCommand.RaiseCanExecuteChanged();
                ViewModelLocator.MainStatic.IsBusy = false;
            });
        }

        /// <summary>
        /// Called when the network state changes.
        /// Executes every time when network becomes connected or disconnected.
        /// </summary>
        /// <param name="connected">True if the network connection is established.</param>
        private void OnNetworkStateChanged(bool connected)
        {
            ExpandSearchBoxCommand.RaiseCanExecuteChanged();
            // Smaller pages are requested on GSM connections; values are listed in the _maxResults
            // comment.
            switch (ViewModelLocator.ApplicationStatic.ConnectionType)
            {
                // GSM halves the page to 10 results per request.
                case NetworkInterfaceType.MobileBroadbandGsm:
                    _maxResults = 10;
                    break;
                // These connection types restore the full page size of MaxResults.
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Wireless80211:
                case NetworkInterfaceType.MobileBroadbandCdma:
                    _maxResults = MaxResults;
                    break;
            }
        }

        #region Background audio player members

        protected override bool NeedToUpdatePlaylist
        {
            // True when new results are waiting to be written, or when another view model has
            // written the playlist since this one did.
            get { return UpdatePlaylistFlag || this.LastPlaylistModifier != LastPlaylistModifier.Search; }
        }

        protected override void OnAudioPlayerTimerTick(object sender, EventArgs e)
        {
            BackgroundAudioPlayer player;
            PlayState playerState;

            try
            {
                player = BackgroundAudioPlayer.Instance;
                playerState = player.PlayerState;
                var currentTrack = player.Track;
                // Nothing is synced until the player has a known state and a track, and this view
                // model has a selected audio.
                if (playerState == PlayState.Unknown || currentTrack == null || SelectedAudio == null)
                {
                    return;
                }

                // The player's track is matched to a result by URL. SingleOrDefault throws
                // InvalidOperationException when two results share a URL, which the catch below
                // turns into a skipped tick.
                var newTrack =
                   (IAudioTrack)Results.SingleOrDefault(searchResult => searchResult.Url == currentTrack.Source.OriginalString);
                // When the player has moved on to another listed track, every flag is reset and
                // the new track becomes selected, playing and buffering until the next tick clears
                // buffering.
                if (newTrack != null && newTrack != SelectedAudio)
                {
                    CleanupTracklist();
                    newTrack.IsSelected = true;
                    newTrack.IsPlaying = true;
                    newTrack.IsBuffering = true;
                    SelectedAudio = newTrack;
                }

                // While playing, buffering shows only when the player's track is tagged
                // "Buffering".
                if (playerState == PlayState.Playing)
                {
                    SelectedAudio.IsBuffering = currentTrack.Tag == "Buffering";
                }

                // The position is truncated to whole seconds, so 83.7 seconds becomes 83.
                SelectedAudio.TrackPosition = (uint)player.Position.TotalSeconds;
            }
            catch (InvalidOperationException)
            {
                // A tick that throws InvalidOperationException ends without changes, and the next
                // tick tries again.
                return;
            }
        }

        protected override void UpdatePlaylist()
        {
            // The mutex serialises playlist file writes with other writers, and is released however
            // the write ends.
            PlaylistMutex.WaitOne();

            Log.Trace("SearchViewModel.UpdatePlaylist()");
            try
            {
                // The Data directory is created if missing, and any old playlist is deleted so
                // CreateNew can make a fresh file.
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!isolatedStorage.DirectoryExists("Data"))
                    {
                        isolatedStorage.CreateDirectory("Data");
                    }

                    if (isolatedStorage.FileExists(PlaylistLocation))
                    {
                        isolatedStorage.DeleteFile(PlaylistLocation);
                    }

                    using (IsolatedStorageFileStream stream = isolatedStorage.OpenFile(PlaylistLocation, FileMode.CreateNew))
                    using (var streamWriter = new StreamWriter(stream))
                    using (var jsonTextWriter = new JsonTextWriter(streamWriter))
                    {
                        // Every result is cast to AudioSearchResult, so this runs only with audio
                        // results listed, which the mode switch's clearing and the IsAudioMode
                        // check in OnSearchCompleted ensure.
                        var audioTracks = new List<AudioTrack>(Results.Count);
                        audioTracks.AddRange(Results.Cast<AudioSearchResult>().Select(audioSearchResult => new AudioTrack { Artist = audioSearchResult.Artist, Title = audioSearchResult.Title, Url = audioSearchResult.Url }));

                        // The file holds a JSON array with one object per track, in result order,
                        // each written by AudioTrack.WriteJson.
                        jsonTextWriter.WriteStartArray();
                        foreach(AudioTrack audioTrack in audioTracks) {
                            audioTrack.WriteJson(jsonTextWriter);
                        }
                        jsonTextWriter.WriteEndArray();

                        // Once the file is written the pending flag is cleared and this view model
                        // is recorded as the playlist's writer, so NeedToUpdatePlaylist turns
                        // false until the list or the owner changes.
                        UpdatePlaylistFlag = false;
                        LastPlaylistModifier = LastPlaylistModifier.Search;
                        ViewModelLocator.DownloadedStatic.MediaQueueOwnerChanged();
                    }
                }
            }
            finally
            {
                PlaylistMutex.ReleaseMutex();
            }
        }

        protected override void CleanupTracklist()
        {
            // Resets every listed result's playback state before a new track is marked as
            // selected.
            foreach (AudioSearchResult audioSearchResult in Results)
            {
                audioSearchResult.ResetAudioTrack();
            }
        }

        #endregion
    }
}
