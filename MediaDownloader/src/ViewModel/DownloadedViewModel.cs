/*
 * Holds the list of finished downloads for the downloaded-media page and shows it in one of two
 * layouts: a flat list with a type filter, or groups keyed by the first character of each title.
 * It also drives background audio playback of the list's audio items. Downloads is the single
 * source list. AddToDownloads and RemoveFromDownloads also patch GroupedDownloads while the
 * grouped layout is active, and DownloadsView is repointed between the two lists whenever
 * IsFlatList or DownloadsListFilter changes. RestoreState loads the list from JSON (falling back
 * to a backup file or an older binary file) and only then hooks CollectionChanged. From then on,
 * each change snapshots the list, saves it on the thread pool under a lock, and may rewrite the
 * audio agent's playlist file. Player events and a timer match the player's current track to an
 * item by URL and update that item's bound state through the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;
using MediaDownloader.Application;
using MediaDownloader.Model;
using MediaDownloader.UI.Controls;
using Microsoft.Phone.BackgroundAudio;
using Serialization;
using Newtonsoft.Json;
using Microsoft.Phone.Controls;
using MediaDownloader.Debug;
using AudioTrack = MediaDownloader.Application.AudioTrack;
using GalaSoft.MvvmLight.Command;
using MediaDownloader.Downloader.Model;
using MediaDownloader.Localization;

namespace MediaDownloader.ViewModel
{
    /// <summary>
    /// Inherits SelectedAudio, AudioPlayerTimer, PlaylistMutex, PlaylistLocation,
    /// LastPlaylistModifier and UpdatePlaylistFlag from AudioPlayerViewModel, and registers itself
    /// with ApplicationStateManager through IPreservable.
    /// </summary>
    public class DownloadedViewModel : AudioPlayerViewModel, IPreservable
    {
        /// <summary>
        /// Both paths are relative to the app's isolated storage. Before overwriting the main file,
        /// SaveState copies it to the backup path, so the backup always holds the previous save;
        /// RestoreState reads the backup when the main file fails to parse.
        /// </summary>
        private const string SerializedDownloadsPath = @"Data\Downloaded.json";
        private const string BackupDownloadsPath = @"Data\DownloadedBackup.json";
        /// <summary>
        /// Static, so every instance shares one lock. It serializes the pool-thread saves queued by
        /// OnDownloadsCollectionChanged, so two writes to the data files never overlap.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// The list as it stood at its last change, copied on the UI thread that changes it, for the
        /// save on the pool.
        /// </summary>
        private volatile FinishedDownloadViewModel[] _downloadsToSave;

        #region Properties
        private ObservableCollection<FinishedDownloadViewModel> _downloads;
        /// <summary>
        /// The master list that the flat view, the groups and the playlist are all built from; it
        /// keeps every item, including those the current filter hides.
        /// </summary>
        public ObservableCollection<FinishedDownloadViewModel> Downloads
        {
            // Created lazily on first read. RestoreState later assigns the backing field directly,
            // replacing whatever collection this getter created.
            get { return _downloads ?? (_downloads = new ObservableCollection<FinishedDownloadViewModel>()); }
        }

        private bool _isFlatList = true;
        /// <summary>
        /// Saved to application settings and read back in the constructor. The setter does not
        /// compare old and new values, so assigning the current value still rebuilds the view and
        /// the playlist.
        /// </summary>
        public bool IsFlatList
        {
            get { return _isFlatList; }
            set
            {
                _isFlatList = value;
                RaisePropertyChanged("IsFlatList");

                IsolatedStorageSettings.ApplicationSettings.Set("IsFlatList", _isFlatList);

                // Playlist order depends on the layout (UpdatePlaylist sorts by group key when
                // grouped), so a layout change must either rewrite the playlist now or flag it for
                // later.
                if (LastPlaylistModifier == ViewModel.LastPlaylistModifier.Downloaded)
                {
                    // Currently viewing downloads list, so
                    // update playlist
                    UpdatePlaylist();
                }
                else
                {
                    // Issue playlist update for the next time
                    // the Downloaded list is accessed
                    UpdatePlaylistFlag = true;
                }

                // In flat mode, filtering is done by the CollectionViewSource predicate over
                // Downloads. In grouped mode, the filter is applied while building the groups, so
                // the source itself is replaced.
                if (_isFlatList)
                {
                    DownloadsView.Source = Downloads;
                    DownloadsView.View.Filter = FilterDownload;
                }
                else
                {
                    // The groups are rebuilt rather than reused, so they reflect the current
                    // filter and the present contents of Downloads.
                    GroupedDownloads = GroupDownloads(DownloadsListFilter);
                    DownloadsView.Source = GroupedDownloads;
                }
            }
        }

        private ObservableCollection<GroupedDownloads<FinishedDownloadViewModel>> _groupedDownloads;
        public ObservableCollection<GroupedDownloads<FinishedDownloadViewModel>> GroupedDownloads
        {
            // Built from the current filter on first read. After that, it is kept in step by
            // AddToDownloads and RemoveFromDownloads and rebuilt by the IsFlatList and
            // DownloadsListFilter setters.
            get { return _groupedDownloads ?? (_groupedDownloads = GroupDownloads(DownloadsListFilter)); }
            set
            {
                _groupedDownloads = value;
                RaisePropertyChanged("GroupedDownloads");
            }
        }

        private CollectionViewSource _downloadsView;
        /// <summary>
        /// The instance is created once; the setters only change its Source and filter, so bindings
        /// made to DownloadsView keep working across layout changes.
        /// </summary>
        public CollectionViewSource DownloadsView
        {
            get
            {
                if (_downloadsView != null) return _downloadsView;

                _downloadsView = new CollectionViewSource();
                // The saved layout is already in _isFlatList by the time this first runs (the
                // constructor loads it), so the view starts in that layout.
                if (IsFlatList)
                {
                    _downloadsView.Source = Downloads;
                }
                else // Downloads are grouped (GroupedDownloads)
                {
                    _downloadsView.Source = GroupedDownloads;
                }

                return _downloadsView;
            }
        }

        private FinishedDownloadViewModel _selectedMedia;
        public FinishedDownloadViewModel SelectedMedia
        {
            get { return _selectedMedia; }
            set
            {
                // A reference check, so reselecting the same item raises no PropertyChanged.
                if (_selectedMedia == value) return;

                _selectedMedia = value;
                RaisePropertyChanged("SelectedMedia");
            }
        }

        private bool _isInSelectionMode;
        public bool IsInSelectionMode
        {
            get { return _isInSelectionMode; }
            set
            {
                _isInSelectionMode = value;
                RaisePropertyChanged("IsInSelectionMode");
            }
        }

        public IEnumerable<FinishedDownloadViewModel> SelectedDownloads
        {
            // Evaluated lazily on each enumeration. Code that removes items while walking the
            // selection copies it to a list first, as DeleteSelectedDownloadsPromptCompleted does.
            get { return Downloads.Where(download => download.IsDownloadSelected); }
        }

        // Keeps track of the amount of tracks in the audio playback agent's playlist.
        // Used to check whether an update to the playlist is even necessary because it
        // contains the same amount of tracks as in Downloads.
        private int TracksInAudioAgentPlaylist
        {
            // Kept in application settings so the count survives restarts. NeedToUpdatePlaylist
            // compares it with the current number of audio downloads, and UpdatePlaylist writes it
            // after each rewrite.
            get { return IsolatedStorageSettings.ApplicationSettings.GetOrDefault<int>("TracksInAudioAgentPlaylist"); }
            set { IsolatedStorageSettings.ApplicationSettings.Set("TracksInAudioAgentPlaylist", value); }
        }

        private DownloadsListFilter _downloadsListFilter;
        public DownloadsListFilter DownloadsListFilter
        {
            get { return _downloadsListFilter; }
            set
            {
                // Choosing the filter that is already active does nothing: the view is not rebuilt
                // and no notification is raised.
                if (_downloadsListFilter == value) return;
                _downloadsListFilter = value;

                if (IsFlatList)
                {
                    DownloadsView.View.Filter = FilterDownload;
                }
                else
                {
                    GroupedDownloads = GroupDownloads(DownloadsListFilter);
                    DownloadsView.Source = GroupedDownloads;
                }

                // The timer only drives the progress display of the selected audio item, which is
                // hidden under the Video filter, so it is stopped there. Switching to All or Audio
                // restarts it only when a track is selected.
                if (_downloadsListFilter == ViewModel.DownloadsListFilter.Video)
                {
                    if (AudioPlayerTimer.IsEnabled)
                        AudioPlayerTimer.Stop();
                }
                else if (SelectedAudio != null)
                {
                    AudioPlayerTimer.Start();
                }

                RaisePropertyChanged("DownloadsListFilter");
            }
        }
        #endregion // Properties

        #region Constructors
        public DownloadedViewModel()
        {
            // In the designer, the constructor returns before touching the timer, the settings or
            // the state manager.
            if (IsInDesignMode)
                return;

            // Init Timer
            AudioPlayerTimer.Tick += OnAudioPlayerTimerTick;

            // Restore saved settings
            if (IsolatedStorageSettings.ApplicationSettings.Contains("IsFlatList"))
                _isFlatList = IsolatedStorageSettings.ApplicationSettings.Get<bool>("IsFlatList");
            
            // Registers with the state manager, which calls back into RestoreState and the other
            // IPreservable members.
            AddToStateManager();
        }
        #endregion // Constructors

        #region Commands
        private RelayCommand<FinishedDownloadViewModel> _downloadDoubleTapCommand;
        public RelayCommand<FinishedDownloadViewModel> DownloadDoubleTapCommand
        {
            get
            {
                // Disabled in selection mode, so tapping items while choosing downloads does not
                // start playback.
                return _downloadDoubleTapCommand ?? (_downloadDoubleTapCommand = new RelayCommand<FinishedDownloadViewModel>(
                    OnDownloadDoubleTap,
                    (download) => !IsInSelectionMode));
            }
        }

        private RelayCommand _selectDownloadsCommand;
        public RelayCommand SelectDownloadsCommand
        {
            get
            {
                // Enabled only when the list has items. OnDownloadsCollectionChanged re-raises
                // CanExecuteChanged for this command and FilterDownloadsCommand after every
                // change.
                return _selectDownloadsCommand ?? (_selectDownloadsCommand = new RelayCommand(
                    OnSelectDownloads,
                    () => Downloads.HasItems()));
            }
        }

        private RelayCommand _cancelSelectDownloadsCommand;
        public RelayCommand CancelSelectDownloadsCommand
        {
            get
            {
                return _cancelSelectDownloadsCommand ?? (_cancelSelectDownloadsCommand = new RelayCommand(
                    OnCancelSelectDownloads));
            }
        }

        private RelayCommand _deleteSelectedDownloadsCommand;
        public RelayCommand DeleteSelectedDownloadsCommand
        {
            get
            {
                // Enabled only while at least one item is checked. Checking a box does not change
                // Downloads itself, so SelectionCheckBoxCommand re-raises this command's
                // CanExecuteChanged on each toggle.
                return _deleteSelectedDownloadsCommand ?? (_deleteSelectedDownloadsCommand = new RelayCommand(
                    OnDeleteSelectedDownloads,
                    () => SelectedDownloads.Any()));
            }
        }

        private RelayCommand _selectionCheckBoxCommand;
        public RelayCommand SelectionCheckBoxCommand
        {
            get
            {
                // Bound to the selection check boxes. Its only job is to make
                // DeleteSelectedDownloadsCommand re-evaluate SelectedDownloads.Any().
                return _selectionCheckBoxCommand ?? (_selectionCheckBoxCommand = new RelayCommand(
                    () => { DeleteSelectedDownloadsCommand.RaiseCanExecuteChanged(); }));
            }
        }

        private RelayCommand<FinishedAudioDownloadViewModel> _playAudioCommand;
        public RelayCommand<FinishedAudioDownloadViewModel> PlayAudioCommand
        {
            get
            {
                // Because && binds tighter than ||, this allows the command whenever selection
                // mode is off; in selection mode, it allows it only for a non-null download whose
                // IsSelected is set.
                return _playAudioCommand ?? (_playAudioCommand = new RelayCommand<FinishedAudioDownloadViewModel>(
                    OnPlayAudio,
                    (download) => (download != null) && download.IsSelected || !IsInSelectionMode));
            }
        }

        private RelayCommand _filterDownloadsCommand;
        public RelayCommand FilterDownloadsCommand
        {
            get
            {
                return _filterDownloadsCommand ?? (_filterDownloadsCommand = new RelayCommand(
                    OnFilterDownloads,
                    () => Downloads.HasItems()));
            }
        }

        private RelayCommand<FinishedAudioDownloadViewModel> _stopAudioCommand;
        public RelayCommand<FinishedAudioDownloadViewModel> StopAudioCommand
        {
            get
            {
                // Has no can-execute check, and the parameter is not used: the command stops
                // whatever track the background player holds.
                return _stopAudioCommand ?? (_stopAudioCommand = new RelayCommand<FinishedAudioDownloadViewModel>(
                    OnStopAudio));
            }
        }

        private void OnDownloadDoubleTap(FinishedDownloadViewModel finishedDownloadViewModel)
        {
            if (finishedDownloadViewModel != null)
            {
                // Audio goes through the base class's PlayPause, which keeps the background player
                // and SelectedAudio in step; any other media uses the item's own Play.
                if (finishedDownloadViewModel is FinishedAudioDownloadViewModel)
                {
                    OnPlayAudio(finishedDownloadViewModel as FinishedAudioDownloadViewModel);
                }
                else
                {
                    finishedDownloadViewModel.Play();
                }
            }
        }

        private void OnSelectDownloads()
        {
            IsInSelectionMode = true;
            DeleteSelectedDownloadsCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Leaves selection mode and clears every checked flag, so the next selection starts empty.
        /// Only flags change here, so enumerating SelectedDownloads while clearing them does not
        /// modify Downloads.
        /// </summary>
        private void OnCancelSelectDownloads()
        {
            IsInSelectionMode = false;
            foreach (var item in SelectedDownloads)
            {
                item.IsDownloadSelected = false;
            }
        }

        private void OnDeleteSelectedDownloads()
        {
            var title = Strings.ConfirmDeletion;
            var message = Strings.AreYouSureYouWantToDeleteSelectedDownloads;
            var buttons = new List<string> { Strings.Delete, Strings.Cancel };

            // The prompt runs asynchronously; nothing is deleted until
            // DeleteSelectedDownloadsPromptCompleted receives the answer.
            XNAMessageBox.ShowAsync(title, message, buttons, 1, XNAMessageBoxIcon.Error, DeleteSelectedDownloadsPromptCompleted, null);

        }

        private void OnPlayAudio(FinishedAudioDownloadViewModel finishedAudioDownload)
        {
            PlayPause(finishedAudioDownload);
        }

        private void OnStopAudio(FinishedAudioDownloadViewModel finishedAudioDownload)
        {
            // Stop UI update
            if (AudioPlayerTimer.IsEnabled)
                AudioPlayerTimer.Stop();

            // The player is stopped first. The selected item's playback state is then reset, and
            // finally the player's track is cleared, so later ticks and play-state events find no
            // track and return early.
            BackgroundAudioPlayer.Instance.Stop();
            if (SelectedAudio != null)
            {
                SelectedAudio.ResetAudioTrack();
                SelectedAudio = null;
            }
            BackgroundAudioPlayer.Instance.Track = null;
        }

        /// <summary>
        /// Shows a popup with one entry per filter. Choosing an entry assigns DownloadsListFilter,
        /// whose setter rebuilds the view.
        /// </summary>
        private void OnFilterDownloads()
        {
            var selector = new MediaDownloaderGroupSelector();
            selector.GroupViewClosing += (sender, args) =>
            {
                // SelectedGroup is null when the popup closes without a choice, which leaves the
                // filter unchanged.
                if (args.SelectedGroup != null)
                    DownloadsListFilter = ((KeyValuePair<string, DownloadsListFilter>)args.SelectedGroup).Value;
            };

            // The panel and item templates come from the resources of the page currently shown in
            // the root frame, so that page must define both keys.
            var phoneApplicationFrame = (PhoneApplicationFrame)System.Windows.Application.Current.RootVisual;
            var currentPage = (PhoneApplicationPage)phoneApplicationFrame.Content;
            selector.GroupItemsPanel = currentPage.Resources["FilterSelectionGroupItemsPanel"] as ItemsPanelTemplate;
            selector.GroupItemTemplate = currentPage.Resources["FilterSelectionGroupItemTemplate"] as DataTemplate;

            // The labels carry counts taken when the popup opens. For example, five downloads with
            // three audio and two video give "All (5)", "Audio (3)" and "Video (2)", using the
            // localized words. The counts do not update while the popup is open.
            var groups = new List<KeyValuePair<string, DownloadsListFilter>>(3)
                         {
                             new KeyValuePair<string, DownloadsListFilter>(string.Format("{0} ({1})", Strings.All, Downloads.Count), ViewModel.DownloadsListFilter.All),
                             new KeyValuePair<string, DownloadsListFilter>(string.Format("{0} ({1})", Strings.Audio, Downloads.Count(d => d.IsAudio)), ViewModel.DownloadsListFilter.Audio),
                             new KeyValuePair<string, DownloadsListFilter>(string.Format("{0} ({1})", Strings.Video, Downloads.Count(d => d.IsVideo)), ViewModel.DownloadsListFilter.Video)
                         };
            selector.ItemsSource = groups;


            selector.Show();
        }

        #endregion // Commands

        #region Methods
        /// <summary>
        /// Downloads are matched by their isolated-storage path, so downloading the same media
        /// again replaces its entry instead of adding a second one. The removal and the addition
        /// each raise CollectionChanged, and each queues its own save.
        /// </summary>
        public void AddFinishedDownload(ActiveDownload activeDownload)
        {
            // Check whether a download of the same media has already been
            // enqueued/finished and remove it in this case
            var existingDownload = Downloads.FirstOrDefault(download => download.IsolatedStorageFileLocation == activeDownload.IsolatedStorageFileLocation);
            if (existingDownload != null)
                RemoveFromDownloads(existingDownload);

            // Check type to instantiate
            var finishedDownloadViewModel = activeDownload.IsAudio ? new FinishedAudioDownloadViewModel(activeDownload) : new FinishedDownloadViewModel(activeDownload);
            AddToDownloads(finishedDownloadViewModel);
        }

        private void DeleteSelectedDownloadsPromptCompleted(MessageBoxResult result, object state)
        {
            // Only OK proceeds; any other answer leaves both the list and the files untouched.
            if (result == MessageBoxResult.OK)
            {
                // Make sure to invoke all delete operations on the UI thread because the IsolatedStorage enumeration
                // and the removal of the finised download from an observable collection have to occur on the UI thread
                DispatcherHelper.UIDispatcher.BeginInvoke(() =>
                {
                    using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // Copied first because RemoveFromDownloads changes Downloads, and
                        // SelectedDownloads enumerates Downloads lazily; removing while
                        // enumerating it directly would throw.
                        var selectedDownloads = new List<FinishedDownloadViewModel>(SelectedDownloads);
                        foreach (var item in selectedDownloads)
                        {
                            // The file is deleted before its entry is removed. If DeleteFile
                            // throws, that entry and every later one stay in the list.
                            storage.DeleteFile(item.IsolatedStorageFileLocation);
                            RemoveFromDownloads(item);
                        }
                    }

                    // Runs in the same dispatcher callback, after all removals, so selection mode
                    // ends only once the list has been updated.
                    IsInSelectionMode = false;
                });
            }
        }

        /// <summary>
        /// Downloads always receives the item. In the grouped layout, the item is also placed into
        /// its group, but only if the current filter shows it.
        /// </summary>
        public void AddToDownloads(FinishedDownloadViewModel newDownload)
        {
            // Add to model for underlying data structure; always needed because the DownloadsView might
            // be replaced with a new grouped list in the filter setter
            Downloads.Add(newDownload);

            // Add to view if download should be displayed
            if (!IsFlatList && FilterDownload(newDownload))
            {
                // The key is the lowercased first character of the title. At most one group exists
                // per key, because GroupDownloads and the insertion below each create a single
                // group per character.
                var groupedDownload = GroupedDownloads.SingleOrDefault(@group => (char) @group.Key == GetKeyFromDownload(newDownload));

                // Add to group
                if (groupedDownload != null)
                    groupedDownload.Add(newDownload);
                else
                {
                    // Create new group containing the download
                    var key = GetKeyFromDownload(newDownload);
                    // A missing key gets a new group that starts with just this download.
                    groupedDownload = new GroupedDownloads<FinishedDownloadViewModel>(key, new List<FinishedDownloadViewModel> {newDownload});

                    // Query for groups with preceding characters and add the newly created
                    // group after the last preceding character
                    var precedingGroups = GroupedDownloads.Where(group => (char)group.Key < key).OrderByDescending(group => (char)group.Key).ToList();
                    if (precedingGroups.Count == 0)
                    {
                        // No group with preceding character was found; add as first element
                        GroupedDownloads.Insert(0, groupedDownload);
                    }
                    else
                    {
                        // Insert group right after preceding group
                        var indexOfPreceding = GroupedDownloads.IndexOf(precedingGroups.ElementAt(0));
                        // The pre-increment inserts just after the nearest preceding group rather
                        // than in its place.
                        GroupedDownloads.Insert(++indexOfPreceding, groupedDownload);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the item from the master list first, which raises the change event and the save.
        /// In the grouped layout, it then removes the item from the group matching its title key.
        /// </summary>
        public void RemoveFromDownloads(FinishedDownloadViewModel download)
        {
            Downloads.Remove(download);
            if (!IsFlatList)
            {
                var groupedDownload = GroupedDownloads.SingleOrDefault(group => (char)group.Key == GetKeyFromDownload(download));
                if (groupedDownload != null)
                    groupedDownload.Remove(download);
            }
        }

        /// <summary>
        /// Serves both as the CollectionViewSource predicate (hence the object parameter) and as a
        /// LINQ predicate in GroupDownloads. It reads the field on each call, so the filter in
        /// force at call time applies; All falls to the default and accepts every item.
        /// </summary>
        private bool FilterDownload(object o)
        {
            var download = (FinishedDownloadViewModel) o;
            switch (_downloadsListFilter)
            {
                case ViewModel.DownloadsListFilter.Audio:
                    return download.IsAudio;
                case ViewModel.DownloadsListFilter.Video:
                    return download.IsVideo;
                default:
                    return true;
            }
        }

        /// <summary>
        /// With All, the predicate is skipped. Groups are ordered by their key as chars, and items
        /// keep their Downloads order within a group. For example, the titles "beta", "Alpha", "9
        /// lives" and "(x)" give keys b, a, 9 and #, so the groups come out as #, 9, a, b.
        /// </summary>
        private ObservableCollection<GroupedDownloads<FinishedDownloadViewModel>> GroupDownloads(DownloadsListFilter filter)
        {
            var grouped = ((filter == ViewModel.DownloadsListFilter.All ? Downloads : Downloads.Where(FilterDownload))
                .GroupBy(download => GetKeyFromDownload(download))
                .OrderBy(group => group.Key))
                .Select(group => new GroupedDownloads<FinishedDownloadViewModel>(group.Key, group));
            return grouped.ToObservableCollection();
        }

        /// <summary>
        /// Groups titles by their first character without regard to case. For example, "Zebra"
        /// gives 'z', "zoo" also gives 'z', and "!Hits" gives '#'.
        /// </summary>
        private char GetKeyFromDownload(FinishedDownloadViewModel finishedDownloadViewModel)
        {
            var key = finishedDownloadViewModel.MediaTitle[0];
            // Every character that is neither a letter nor a digit shares the single '#' bucket.
            if (!char.IsLetterOrDigit(key))
                return '#';
            return char.ToLowerInvariant(key);
        }
        #endregion //Methods

        #region IPreservable

        #region Properties
        /// <summary>
        /// Always reports false, and assignments have no effect; the list is saved by
        /// OnDownloadsCollectionChanged on every change instead.
        /// </summary>
        public bool NeedToSerialize
        {
            get { return false; }
            set { }
        }

        public RestoreType RestoreAppliesToAction
        {
            get { return RestoreType.OnContinue; }
        }
        #endregion

        #region Methods
        public void AddToStateManager()
        {
            ApplicationStateManager.Instance.AddObject(this);
        }

        public void RemoveFromStateManager()
        {
            ApplicationStateManager.Instance.RemoveObject(this);
        }

        public void RestoreState()
        {
            Log.Trace(@"CALL DownloadedViewModel.RestoreState()");
            // Starts from an empty list, so when no data file exists, Downloads stays empty.
            // Assigning the field raises no change events, and the save handler is not attached
            // until the end.
            _downloads = new ObservableCollection<FinishedDownloadViewModel>();
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The JSON file takes precedence; the older binary file is only read when no JSON
                // file exists.
                if (storage.FileExists(SerializedDownloadsPath))
                {
                    try
                    {
                        // If the main file fails to parse, the items read from it so far are
                        // dropped before the backup is read into _downloads.
                        RestoreStateInternal(storage, SerializedDownloadsPath);
                    }
                    catch (Exception)
                    {
                        // Try restore from backup file

                        try
                        {
                            _downloads.Clear();
                            // Any failure to read the backup is swallowed, leaving the list empty
                            // or holding the items read before the error. The main file is then
                            // deleted, so the next SaveState finds no main file to copy and the
                            // backup is not overwritten with the damaged data.
                            RestoreStateInternal(storage, BackupDownloadsPath);
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // File corrupt, so delete it
                            storage.DeleteFile(SerializedDownloadsPath);
                        }
                    }

                    // Check whether downloads exist in local storage
                    for (var i = _downloads.Count - 1; i >= 0; i--)
                    {
                        // The loop walks backwards, so removing index i does not shift entries
                        // that are still to be checked. Entries whose media file is gone from
                        // storage are dropped.
                        if (!storage.FileExists(_downloads[i].IsolatedStorageFileLocation))
                        {
                            _downloads.Remove(_downloads[i]);
                        }
                    }
                }
                else
                {
                    // Check whether file exists at old location
                    if (storage.FileExists(@"Data\Downloaded.data"))
                    {
                        // Reads the older binary format with SilverlightSerializer. The next save
                        // writes JSON to the new path; once that file exists, this branch is no
                        // longer reached.
                        using (var dataFile = storage.OpenFile(@"Data\Downloaded.data", FileMode.Open))
                        {
                            _downloads = SilverlightSerializer.Deserialize<ObservableCollection<FinishedDownloadViewModel>>(dataFile);
                        }

                        // Check whether downloads exist in local storage
                        for (var i = _downloads.Count - 1; i >= 0; i--)
                        {
                            if (!storage.FileExists(_downloads[i].IsolatedStorageFileLocation))
                            {
                                _downloads.Remove(_downloads[i]);
                            }
                        }
                    }
                }
            }

            // Attached only after loading, so filling the list during a restore neither triggers
            // saves nor touches the playlist; every change after this point does.
            Downloads.CollectionChanged += OnDownloadsCollectionChanged;
        }


        /// <summary>
        /// Streams the file token by token rather than loading it whole. It looks for the
        /// "Downloads" property, and inside that array, each "$type" property names the concrete
        /// class to create; that item's own ReadJson then reads its remaining fields from the same
        /// reader. Any exception propagates to RestoreState, which decides on the backup.
        /// </summary>
        private void RestoreStateInternal(IsolatedStorageFile storage, string path)
        {
            using (var dataFile = storage.OpenFile(path, FileMode.Open))
            using (var containerTextReader = new StreamReader(dataFile))
            using (var jsonReader = new JsonTextReader(containerTextReader))
            {
                while (jsonReader.Read())
                {
                    // Only property names matter; start and end tokens and values outside the
                    // array are skipped.
                    if (jsonReader.TokenType != JsonToken.PropertyName)
                        continue;

                    switch ((string) jsonReader.Value)
                    {
                        case "Downloads":

                            // Read array items
                            while (jsonReader.Read())
                            {
                                // The end of the array closes the item list; the outer loop then
                                // reads on to the end of the file.
                                if (jsonReader.TokenType == JsonToken.EndArray)
                                    break;

                                if (jsonReader.TokenType != JsonToken.PropertyName)
                                    continue;

                                switch ((string)jsonReader.Value)
                                {
                                    case "$type":
                                        var typeName = jsonReader.ReadAsString();
                                        // The class must have a parameterless constructor. If
                                        // Type.GetType cannot resolve the name, it returns null,
                                        // CreateInstance throws, and RestoreState falls back to
                                        // the backup.
                                        var downloadedMediaViewModel = (FinishedDownloadViewModel)Activator.CreateInstance(Type.GetType(typeName));
                                        downloadedMediaViewModel.ReadJson(jsonReader);
                                        _downloads.Add(downloadedMediaViewModel);
                                        break;
                                }
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Called on a pool thread under Locker by OnDownloadsCollectionChanged. It writes
        /// {"Downloads":[...]}, the layout RestoreStateInternal expects, from the snapshot rather
        /// than from Downloads, so this thread never enumerates the collection the UI changes.
        /// </summary>
        public void SaveState()
        {
            Log.Trace(@"CALL DownloadedViewModel.SaveState()");
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Check whether internal directory already exists
                if (!storage.DirectoryExists("Data"))
                    storage.CreateDirectory("Data");

                // Check whether file alreaady exists
                if (storage.FileExists(SerializedDownloadsPath))
                {
                    // Copy current/old file to backup location
                    storage.CopyFile(SerializedDownloadsPath, BackupDownloadsPath, true);
                }

                // FileMode.Create truncates any existing content before the new list is written.
                using (var dataFile = storage.OpenFile(SerializedDownloadsPath, FileMode.Create))
                using (var containerTextWriter = new StreamWriter(dataFile))
                using (var jsonWriter = new JsonTextWriter(containerTextWriter))
                {
                    jsonWriter.WriteStartObject();

                    jsonWriter.WritePropertyName("Downloads");
                    jsonWriter.WriteStartArray();

                    // Write array items
                    var downloadsToSave = _downloadsToSave;
                    for (var i = 0; i < downloadsToSave.Length; i++)
                    {
                        downloadsToSave[i].WriteJson(jsonWriter);
                    }

                    jsonWriter.WriteEndArray();
                    jsonWriter.WriteEndObject();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread for each change to Downloads. Each change queues its own save, and
        /// the lock runs the saves one at a time; because each save reads whichever snapshot is
        /// newest when it starts writing, two quick additions may produce two saves that both write
        /// the two-item list.
        /// </summary>
        private void OnDownloadsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Save changes from Downloads to storage
            _downloadsToSave = Downloads.ToArray();
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                lock (Locker)
                {
                    SaveState();
                }
            });

            // Update Home statistics
            ViewModelLocator.HomeStatic.UpdateStatistics();

            // Update commands
            SelectDownloadsCommand.RaiseCanExecuteChanged();
            FilterDownloadsCommand.RaiseCanExecuteChanged();

            // Check whether to update the playlist
            if (((e.NewItems != null) && (e.NewItems[0] is FinishedAudioDownloadViewModel)) || ((e.OldItems != null) && (e.OldItems[0] is FinishedAudioDownloadViewModel)))
            {
                // Audio has been added or removed from downloaded list

                if (LastPlaylistModifier == ViewModel.LastPlaylistModifier.Downloaded)
                {
                    // Currently viewing the Downloaded list, so update immediately
                    UpdatePlaylist();
                }
                else
                {
                    // Issue playlist update for next time
                    // Downloaded list becomes active
                    UpdatePlaylistFlag = true;
                }
            }
        }
        #endregion
        #endregion

        #region Media List, Mutex, and Timer Methods

        /// <summary>
        /// Example: with the flag clear, Downloaded as last modifier, 4 tracks recorded and 4 audio
        /// downloads, this returns false and the playlist file is kept; after one audio download is
        /// removed, 3 differs from 4 and it returns true.
        /// </summary>
        protected override bool NeedToUpdatePlaylist
        {
            get
            {
                // No need to update the playlist for the App Agent if the
                // playlist already contains the latest downloads.
                return UpdatePlaylistFlag ||
                       LastPlaylistModifier != ViewModel.LastPlaylistModifier.Downloaded ||
                       TracksInAudioAgentPlaylist != Downloads.Count(download => download.IsAudio);
            }
        }

        /// <summary>
        /// Polls the background player on each timer tick. It keeps SelectedAudio pointing at the
        /// player's current track and refreshes that item's duration and position.
        /// </summary>
        protected override void OnAudioPlayerTimerTick(object sender, EventArgs eventArgs)
        {
            try
            {
                var player = BackgroundAudioPlayer.Instance;
                var state = player.PlayerState;
                var currentTrack = player.Track;

                // When the user switches from the player to another tab in the App Agent or
                // to the DownloadedViewModel executing this method, the player's PlayerState
                // is PlayState.Unknown and the Track is initially null (executing this method
                // will cause an InvalidOperationException)
                if (state == PlayState.Unknown || currentTrack == null || SelectedAudio == null)
                {
                    return;
                }

                // Unselect all played tracks that aren't the current track (needed for playlist batch update mode)
                var track = (IAudioTrack)Downloads.Where(download => download.IsAudio).SingleOrDefault(download => ((IAudioTrack)download).Url == currentTrack.Source.OriginalString);
                // The player has moved to another item, for example the next track in the
                // playlist, so every audio item is reset and the new one is marked as selected,
                // playing and buffering.
                if (track != null && track != SelectedAudio)
                {
                    CleanupTracklist();

                    track.IsSelected = true;
                    track.IsPlaying = true;
                    track.IsBuffering = true;
                    SelectedAudio = track;
                }


                // Reset duration because of possible new start
                if (state == PlayState.Playing)
                {
                    // The duration is filled once from the player when still 0; the cast drops
                    // fractions, so 215.7 seconds becomes 215.
                    if (((FinishedAudioDownloadViewModel)SelectedAudio).Duration == 0)
                        ((FinishedAudioDownloadViewModel)SelectedAudio).Duration = (uint)currentTrack.Duration.TotalSeconds;
                    SelectedAudio.IsBuffering = false;
                    SelectedAudio.IsTimelineVisible = true;
                }

                // Update current track position
                SelectedAudio.TrackPosition = (uint)player.Position.TotalSeconds;
            }
            catch (InvalidOperationException)
            {
                // When resuming the App Agent from Lock Screen or returning to an already active app,
                // the current Player position is disposed accessing Positon throws InvalidOperationException
                // Don't do anything here, because the Player already receives a valid Position once
                // the Playstate has changed
            }
        }

        /// <summary>
        /// Rewrites the playlist file read by the background audio agent, as a JSON array of
        /// tracks.
        /// </summary>
        protected override void UpdatePlaylist()
        {
            // The mutex guards the playlist file, and is released however the update ends.
            PlaylistMutex.WaitOne();

            Log.Trace("DownloadedViewModel.UpdatePlaylist()");
            
            try
            {
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Check whether internal directory already exists
                    if (!storage.DirectoryExists("Data"))
                        storage.CreateDirectory("Data");

                    // Delete existing file first
                    if (storage.FileExists(PlaylistLocation))
                        storage.DeleteFile(PlaylistLocation);

                    using (var dataFile = storage.OpenFile(PlaylistLocation, FileMode.OpenOrCreate))
                    using (var containerTextWriter = new StreamWriter(dataFile))
                    using (var jsonWriter = new JsonTextWriter(containerTextWriter))
                    {
                        var audioDownloads = Downloads.Where(download => download.IsAudio);
                        // The order here must match the list the user sees. The flat list keeps
                        // insertion order, and the grouped list is sorted by the key of its group.
                        var sortableAudioDownloads = new List<FinishedDownloadViewModel>(IsFlatList ? audioDownloads : audioDownloads.OrderBy(GetKeyFromDownload));
                        var convertedTracks = new List<AudioTrack>(sortableAudioDownloads.Count);
                        // Only Artist, Title and Url go into the playlist; each track's WriteJson
                        // decides the exact fields.
                        convertedTracks.AddRange(sortableAudioDownloads.Cast<FinishedAudioDownloadViewModel>().Select(finishedAudioDownload => new AudioTrack
                                                                                                                                                           {
                                                                                                                                                               Artist = finishedAudioDownload.Artist,
                                                                                                                                                               Title = finishedAudioDownload.Title,
                                                                                                                                                               Url = finishedAudioDownload.Url
                                                                                                                                                           }));

                        // Write array items
                        jsonWriter.WriteStartArray();
                        foreach (var audioTrack in convertedTracks)
                        {
                            audioTrack.WriteJson(jsonWriter);
                        }
                        jsonWriter.WriteEndArray();

                        // Update flags because function was called directly by the user changing the
                        // filter setting or the setter of the property will recall this method
                        UpdatePlaylistFlag = false;
                        LastPlaylistModifier = LastPlaylistModifier.Downloaded;
                        // The recorded count lets NeedToUpdatePlaylist skip the next rewrite when
                        // the number of audio downloads has not changed.
                        TracksInAudioAgentPlaylist = convertedTracks.Count;

                        // Notify Search(VM) that Downloaded (V) has became the last playlist modifier (VM)
                        ViewModelLocator.SearchStatic.MediaQueueOwnerChanged();
                    }
                }
            }
            finally
            {
                // Released in finally, so an exception while writing does not leave the mutex
                // held.
                PlaylistMutex.ReleaseMutex();
            }
        }

        protected override void CleanupTracklist()
        {
            // Unselect all played tracks (needed for playlist batch update mode)
            foreach (FinishedAudioDownloadViewModel playedAudioTrack in Downloads.Where(download => download.IsAudio))
            {
                // Every audio item is reset, whether or not it was played.
                playedAudioTrack.ResetAudioTrack();
            }
        }

        protected override void OnPlayStateChanged(object sender, EventArgs e)
        {
            // The sender is the player that raised the event; the Stopped case reads
            // BackgroundAudioPlayer.Instance instead.
            var player = (BackgroundAudioPlayer)sender;
            // InvalidOperationException from reading player properties is caught at the end, and
            // the event is then ignored, as in the tick handler.
            try
            {
                Log.Trace("DownloadedViewModel.OnPlayStateChanged(object, EventArgs)");
                Log.Debug("  PlayState => " + player.PlayerState);

                switch (player.PlayerState)
                {
                    case PlayState.Playing:
                        if (SelectedAudio != null)
                        {
                            // The player raises this event off the UI thread, so changes to bound
                            // properties are sent through the UI dispatcher, on the track taken now:
                            // a change of the queue's owner queued before them clears the field.
                            var selectedAudio = SelectedAudio;
                            DispatcherHelper.UIDispatcher.BeginInvoke(() => selectedAudio.IsPlaying = true);
                        }
                        else if(SelectedAudio == null && player.Track != null)
                        {
                            // When the player already holds a track but no item is selected, the
                            // matching item is found by URL. SelectedAudio is set on this thread,
                            // while the item's bound flags are set through the dispatcher on the
                            // captured instance.
                            SelectedAudio = (IAudioTrack)Downloads.Where(download => download.IsAudio).SingleOrDefault(download => ((IAudioTrack)download).Url == player.Track.Source.OriginalString);
                            if (SelectedAudio != null)
                            {
                                var selectedAudio = SelectedAudio;
                                DispatcherHelper.UIDispatcher.BeginInvoke(() =>
                                                                              {
                                                                                  selectedAudio.IsSelected = true;
                                                                                  selectedAudio.IsPlaying = true;
                                                                                  selectedAudio.IsTimelineVisible = true;
                                                                              });
                            }
                        }
                        break;

                    case PlayState.Paused:
                        if (SelectedAudio != null)
                        {
                            var selectedAudio = SelectedAudio;
                            DispatcherHelper.UIDispatcher.BeginInvoke(() => selectedAudio.IsPlaying = false);
                        }
                        else if (SelectedAudio == null && player.Track != null)
                        {
                            SelectedAudio = (IAudioTrack)Downloads.Where(download => download.IsAudio).SingleOrDefault(download => ((IAudioTrack)download).Url == player.Track.Source.OriginalString);
                            if (SelectedAudio != null)
                            {
                                var selectedAudio = SelectedAudio;
                                DispatcherHelper.UIDispatcher.BeginInvoke(() =>
                                                                              {
                                                                                  selectedAudio.IsSelected = true;
                                                                                  ((FinishedAudioDownloadViewModel)selectedAudio).Duration = (uint)player.Track.Duration.TotalSeconds;
                                                                                  selectedAudio.TrackPosition = (uint)player.Position.TotalSeconds;
                                                                                  selectedAudio.IsTimelineVisible = true;
                                                                              });
                            }
                        }
                        break;

                    case PlayState.Stopped:
                        // When stopped, a matching item is only marked as selected; its playing
                        // and timeline flags are left unchanged.
                        if (SelectedAudio == null && BackgroundAudioPlayer.Instance.Track != null)
                        {
                            SelectedAudio = (IAudioTrack)Downloads.Where(download => download.IsAudio).SingleOrDefault(download => ((IAudioTrack) download).Url == BackgroundAudioPlayer.Instance.Track.Source.OriginalString);
                            if (SelectedAudio != null)
                            {
                                var selectedAudio = SelectedAudio;
                                DispatcherHelper.UIDispatcher.BeginInvoke(() => { selectedAudio.IsSelected = true; });
                            }
                        }
                        break;

                    case PlayState.Unknown:
                        // An item still buffering is left as it is; otherwise its playing,
                        // buffering and timeline flags are all cleared.
                        if (SelectedAudio != null && !SelectedAudio.IsBuffering)
                        {
                            var selectedAudio = SelectedAudio;
                            DispatcherHelper.UIDispatcher.BeginInvoke(() =>
                                                                          {
                                                                              selectedAudio.IsPlaying = false;
                                                                              selectedAudio.IsBuffering = false;
                                                                              selectedAudio.IsTimelineVisible = false;
                                                                          });
                        }
                        break;
                }

            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Restarts the progress timer on the same condition the DownloadsListFilter setter uses: a
        /// selected track and a filter other than Video.
        /// </summary>
        public override void OnActive()
        {
            Log.Trace("CALL DownloadedViewModel.OnActive()");
            if (SelectedAudio != null && DownloadsListFilter != ViewModel.DownloadsListFilter.Video)
            {
                AudioPlayerTimer.Start();
            }
        }

        #endregion

    }
}
