/*
 * Drives the Downloaded list's view model through its commands on a started app. Files are written
 * straight into isolated storage, a scripted host answers dialogs, and the background audio player
 * advances as the dispatcher runs. Finished builds what the downloader would hand over, and Add
 * feeds it to the list. Saved and WaitUntilSaved read the list's file under the view model's own
 * lock, because saving happens off the UI thread. Playlist reads the audio agent's private
 * playlist. Dispose waits for the last save and shuts the player down before the base class tears
 * the app down.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using MediaDownloader.Application;
using MediaDownloader.AudioPlaybackAgent;
using MediaDownloader.Downloader.Model;
using MediaDownloader.Downloader.Types;
using MediaDownloader.ViewModel;
using Microsoft.Phone.BackgroundAudio;
using Newtonsoft.Json.Linq;
using PhoneHost;
using WindowsPhone;
using Xunit;
using AudioTrack = Microsoft.Phone.BackgroundAudio.AudioTrack;

namespace MediaDownloader.Tests
{
    /// <summary>The Downloaded list's jobs, each on the app as the start command runs it.</summary>
    public class DownloadedJobsTests : AppTest
    {
        /// <summary>
        /// One player instance, shared by the tests, the app and the agent.
        /// </summary>
        private static readonly BackgroundAudioPlayer Player = BackgroundAudioPlayer.Instance;

        private static DownloadedViewModel Downloaded
        {
            get { return Locator.Downloaded; }
        }

        /// <summary>What the downloader hands over when a download is done: its file a minute long at 128 kbit/s.</summary>
        private static ActiveDownload Finished(string title, bool audio = true)
        {
            // The flag picks .mp4 and a VideoLink or .mp3 and an AudioLink, so IsAudio and the
            // media player path follow from it.
            string location = "Downloads/" + title + (audio ? ".mp3" : ".mp4");
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            storage.CreateDirectory("Downloads");
            using (var file = storage.OpenFile(location, FileMode.Create))
            {
                // 60 × 16000 = 960000 bytes; 128 kbit/s is 16000 bytes a second, so the player
                // reports a 60-second duration, as the playback tests expect.
                file.SetLength(60 * 16000);
            }
            MediaLink link = audio ? new AudioLink("http://203.0.113.10/mp3/1.mp3", AudioStreamType.Compressed) : new VideoLink { Url = "http://www.youtube.com/videoplayback?id=1", MediaFormat = "mp4" };
            return new ActiveDownload { MediaInfo = audio ? new AudioInfo { Title = title } : new MediaInfo { Title = title }, Link = link, IsolatedStorageFileLocation = location, BytesDownloadTotal = 60 * 16000 };
        }

        private static FinishedDownloadViewModel[] Add(params string[] titles)
        {
            foreach (string title in titles)
            {
                Downloaded.AddFinishedDownload(Finished(title));
            }
            // Single requires unique titles within the list; the view models come back in the
            // order the titles were given.
            return titles.Select(title => Downloaded.Downloads.Single(d => d.MediaTitle == title)).ToArray();
        }

        private static FinishedAudioDownloadViewModel Song(string title)
        {
            return (FinishedAudioDownloadViewModel)Downloaded.Downloads.Single(d => d.MediaTitle == title);
        }

        private static string[] Titles(System.Collections.IEnumerable downloads)
        {
            return downloads.Cast<FinishedDownloadViewModel>().Select(d => d.MediaTitle).ToArray();
        }

        private static bool Exists(string path)
        {
            return File.Exists(IsolatedStorageFile.GetFullPath(path));
        }

        /// <summary>The titles saved in the list's file, read under the lock the app saves it under.</summary>
        private static string Saved()
        {
            // Reads the private static Locker by reflection and holds it, so the file is never
            // read halfway through a save.
            lock (typeof(DownloadedViewModel).GetField("Locker", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
            {
                string path = IsolatedStorageFile.GetFullPath(@"Data\Downloaded.json");
                // Returns the titles joined by spaces, an empty string for a list with no entries,
                // and null when no file exists yet.
                return File.Exists(path) ? string.Join(" ", JObject.Parse(File.ReadAllText(path))["Downloads"].Select(item => (string)item.SelectToken("FinishedDownload.MediaInfo.Title"))) : null;
            }
        }

        /// <summary>Waits until the list's file holds these titles and the saves (off the UI thread) are over.</summary>
        private static void WaitUntilSaved(string titles)
        {
            RunUntil(() => Saved() == titles);
            // After the first match, 300 ms more of dispatcher work lets any save still in flight
            // finish, and the second check proves it left the file unchanged.
            Deployment.Current.Dispatcher.RunUntil(() => false, TimeSpan.FromMilliseconds(300));
            Assert.Equal(titles, Saved());
        }

        /// <summary>The playlist's titles as the audio agent reads them.</summary>
        private static string[] Playlist()
        {
            // The agent is constructed before its private static _playlist field is read by
            // reflection.
            new AudioPlayer();
            var playlist = (System.Collections.Generic.List<AudioTrack>)typeof(AudioPlayer).GetField("_playlist", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            return playlist.Select(track => track.Title).ToArray();
        }

        private static bool IsPlaying(FinishedAudioDownloadViewModel song)
        {
            // All four must agree: the player's state, and the view model's selection, playing
            // flag and visible timeline.
            return Player.PlayerState == PlayState.Playing && song.IsSelected && song.IsPlaying && song.IsTimelineVisible;
        }

        public override void Dispose()
        {
            // The list is saved off the UI thread: the store goes only once the last change is in it.
            if (Phone.App != null && !Phone.IsClosed)
            {
                WaitUntilSaved(string.Join(" ", Titles(Downloaded.Downloads)));
            }
            // No agent call may outlive the store.
            BackgroundAudioPlayer.AgentType = null;
            Player.Close();
            RunUntil(() => Player.PlayerState == PlayState.Shutdown);
            base.Dispose();
        }

        [Fact]
        public void TheListComesBackFromItsFileWithoutEntriesWhoseFileIsGoneAndEachChangeIsSaved()
        {
            Start();
            Add("Song");
            Downloaded.AddFinishedDownload(Finished("Film", false));
            WaitUntilSaved("Song Film");
            Close();
            // The video's file is deleted while the app is closed, so the next start must drop its
            // entry.
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile("Downloads/Film.mp4");

            Start();
            Assert.Equal(new[] { "Song" }, Titles(Downloaded.Downloads));
            Assert.True(Downloaded.Downloads[0].IsAudio);
            Downloaded.RemoveFromDownloads(Downloaded.Downloads[0]);
            // Removing the last entry writes a file with no titles, hence the empty string rather
            // than null.
            WaitUntilSaved(string.Empty);
        }

        [Fact]
        public void TheGroupPickerShowsTheCountsAndFiltersAndVideoStopsTheAudioTimer()
        {
            Start();
            var songs = Add("A", "B");
            Downloaded.AddFinishedDownload(Finished("Film", false));
            Downloaded.PlayAudioCommand.Execute(songs[0]);
            Player.Position = TimeSpan.FromSeconds(30);
            RunUntil(() => ((FinishedAudioDownloadViewModel)songs[0]).TrackPosition >= 30);

            // The answer "2" picks the third choice, Video, as the filtered view holding only Film
            // shows.
            Host.Answers.Enqueue("2");
            Downloaded.FilterDownloadsCommand.Execute(null);
            // The counts come from the list: three in all, two songs, one film.
            Assert.Contains("groups: Pick a group [[All (3), All] | [Audio (2), Audio] | [Video (1), Video]]", Host.Shown);
            Assert.Equal(new[] { "Film" }, Titles(Downloaded.DownloadsView.View));
            Player.Position = TimeSpan.FromSeconds(10);
            // While the video filter is on, the audio timer is stopped, so moving the player back
            // to 10 s leaves the shown position at 30 or more for 1.5 s.
            Deployment.Current.Dispatcher.RunUntil(() => false, TimeSpan.FromSeconds(1.5));
            Assert.True(((FinishedAudioDownloadViewModel)songs[0]).TrackPosition >= 30);

            // An answer can also be the choice's full text; back on Audio, the timer resumes and
            // picks up the 10 s position.
            Host.Answers.Enqueue("[Audio (2), Audio]");
            Downloaded.FilterDownloadsCommand.Execute(null);
            Assert.Equal(new[] { "A", "B" }, Titles(Downloaded.DownloadsView.View));
            RunUntil(() => ((FinishedAudioDownloadViewModel)songs[0]).TrackPosition < 30);
        }

        [Fact]
        public void GroupedModeIsKeptAcrossARestartAndNewDownloadsJoinOrOpenTheirGroup()
        {
            Start();
            Add("beta", "(live)", "Alpha", "9 lives");
            // Grouped mode is saved and must survive the Restart.
            Downloaded.IsFlatList = false;
            WaitUntilSaved("beta (live) Alpha 9 lives");
            Restart();

            Assert.False(Downloaded.IsFlatList);
            Add("apple", "zoo", "Cat");
            Assert.Same(Downloaded.GroupedDownloads, Downloaded.DownloadsView.Source);
            // Keys are first characters, lower-cased: "(live)" goes under "#", "9 lives" under
            // "9", and Alpha and apple share "a"; new titles join an existing group or open one in
            // sorted place.
            Assert.Equal("# 9 a b c z", string.Join(" ", Downloaded.GroupedDownloads.Select(g => g.Key)));
            // Group index 2 is "a", holding Alpha before apple.
            Assert.Equal(new[] { "Alpha", "apple" }, Titles(Downloaded.GroupedDownloads[2]));
        }

        [Fact]
        public void PicksAreDeletedWithTheirFilesAfterTheConfirmationAndCancelClearsThem()
        {
            Start();
            var downloads = Add("A", "B", "C");
            Downloaded.SelectDownloadsCommand.Execute(null);
            downloads[0].IsDownloadSelected = true;
            // Cancelling leaves selection mode and clears the pick already made.
            Downloaded.CancelSelectDownloadsCommand.Execute(null);
            Assert.False(Downloaded.IsInSelectionMode || downloads[0].IsDownloadSelected);

            Downloaded.SelectDownloadsCommand.Execute(null);
            downloads[0].IsDownloadSelected = downloads[1].IsDownloadSelected = true;
            // The scripted answer confirms the dialog; deletion then completes asynchronously,
            // hence the RunUntil.
            Host.Answers.Enqueue("Delete");
            Downloaded.DeleteSelectedDownloadsCommand.Execute(null);
            RunUntil(() => Downloaded.Downloads.Count == 1 && !Downloaded.IsInSelectionMode);
            Assert.False(Exists("Downloads/A.mp3") || Exists("Downloads/B.mp3"));

            // The first delete of C is answered Cancel and keeps it; the second is confirmed, so
            // the question naming C is shown twice.
            Host.Answers.Enqueue("Cancel");
            Host.Answers.Enqueue("Delete");
            downloads[2].DeleteDownloadCommand.Execute(downloads[2]);
            downloads[2].DeleteDownloadCommand.Execute(downloads[2]);
            RunUntil(() => Downloaded.Downloads.Count == 0);
            Assert.Equal(2, Host.Shown.Count(line => line.StartsWith("message: ") && line.Contains("C?")));
            Assert.False(Exists("Downloads/C.mp3"));
        }

        [Fact]
        public void AVideoGoesToTheMediaPlayerAfterBackgroundAudioIsClosed()
        {
            Start();
            var song = (FinishedAudioDownloadViewModel)Add("Song")[0];
            Downloaded.AddFinishedDownload(Finished("Film", false));
            Downloaded.DownloadDoubleTapCommand.Execute(song);
            RunUntil(() => IsPlaying(song));

            // Playing the film opens the media player on its file and then closes background
            // audio, which also deselects the song.
            Downloaded.Downloads[1].PlayCommand.Execute(Downloaded.Downloads[1]);
            Assert.Contains("media player: Media=Downloads/Film.mp4", Host.Shown);
            RunUntil(() => Player.PlayerState == PlayState.Shutdown && !song.IsSelected);
        }

        [Fact]
        public void AudioPlaysFromThePlaylistSeeksPausesStopsAndTheVolumeControlMovesTheMark()
        {
            Start();
            Add("b", "a", "c");
            var b = Song("b");
            Downloaded.PlayAudioCommand.Execute(b);
            // The flat list's order (b, a, c) makes the playlist, not the alphabet.
            Assert.Equal(new[] { "b", "a", "c" }, Playlist());
            // The 60 s duration comes from the file size set in Finished.
            RunUntil(() => IsPlaying(b) && b.Duration == 60);

            // The seek applies between mouse enter and mouse leave on the timeline; here it moves
            // to 42 s.
            Downloaded.PlaybackTimelineMouseEnterCommand.Execute(null);
            Downloaded.PlaybackTimelineValueChangedCommand.Execute(new RoutedPropertyChangedEventArgs<double>(0, 42));
            RunUntil(() => b.TrackPosition >= 42);
            Downloaded.PlaybackTimelineMouseLeaveCommand.Execute(null);

            // Play on the song already playing pauses it and keeps it selected.
            Downloaded.PlayAudioCommand.Execute(b);
            RunUntil(() => Player.PlayerState == PlayState.Paused && !b.IsPlaying && b.IsSelected);
            Phone.Execute("volume next");
            RunUntil(() => IsPlaying(Song("a")) && !b.IsSelected);
            // Next goes from a to c, and two previous steps return to a and then b, which starts
            // again from its beginning, so below 42.
            Phone.Execute("volume next");
            Phone.Execute("volume previous");
            Phone.Execute("volume previous");
            RunUntil(() => IsPlaying(b) && !Song("a").IsSelected && b.TrackPosition < 42);

            Downloaded.StopAudioCommand.Execute(b);
            RunUntil(() => Player.PlayerState == PlayState.Stopped && !b.IsSelected);
        }

        [Fact]
        public void ThePlaylistIsRebuiltWhenTheListTheModeOrTheOwnerChanges()
        {
            Start();
            Add("beta", "apple");
            Downloaded.PlayAudioCommand.Execute(Song("beta"));
            Add("Zulu");
            // A song added while the flat list's playlist plays is appended to it.
            Assert.Equal(new[] { "beta", "apple", "Zulu" }, Playlist());
            Downloaded.IsFlatList = false;
            // Grouped mode orders the playlist alphabetically, ignoring case, so Zulu stays last.
            Assert.Equal(new[] { "apple", "beta", "Zulu" }, Playlist());

            // Another list (Search) takes the playlist over.
            IsolatedStorageSettings.ApplicationSettings.Set("LastPlaylistModifier", LastPlaylistModifier.Search);
            // With the playlist file gone and another owner recorded, playing rebuilds the
            // playlist from this list in its current grouped order.
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(@"Data\Playlist.json");
            Downloaded.PlayAudioCommand.Execute(Song("Zulu"));
            Assert.Equal(new[] { "apple", "beta", "Zulu" }, Playlist());
            RunUntil(() => IsPlaying(Song("Zulu")));
        }

        [Fact]
        public void AtItsEndTheLastSongGoesOnToTheFirst()
        {
            Start();
            Add("a", "b");
            Downloaded.PlayAudioCommand.Execute(Song("b"));
            RunUntil(() => IsPlaying(Song("b")));

            // Half a second before the 60 s end; when b, the last song, ends, play wraps round to
            // a.
            Player.Position = TimeSpan.FromSeconds(59.5);
            RunUntil(() => IsPlaying(Song("a")));
        }

        /// <summary>Writes the playlist anew, as the app does.</summary>
        private static void WritePlaylist(string text)
        {
            var storage = IsolatedStorageFile.GetUserStoreForApplication();
            // Deleted first because FileMode.CreateNew fails when the file already exists.
            storage.DeleteFile(@"Data\Playlist.json");
            using (var writer = new StreamWriter(storage.OpenFile(@"Data\Playlist.json", FileMode.CreateNew)))
            {
                writer.Write(text);
            }
        }

        [Fact]
        public void AFileListedTwiceIsSkippedPastAndAnUnreadablePlaylistKeepsNoLock()
        {
            Start();
            Add("a", "b");
            Downloaded.PlayAudioCommand.Execute(Song("a"));
            RunUntil(() => IsPlaying(Song("a")));
            var playlist = JArray.Parse(File.ReadAllText(IsolatedStorageFile.GetFullPath(@"Data\Playlist.json")));
            // A copy of the first entry inserted at index 1 lists a's file twice.
            playlist.Insert(1, playlist[0].DeepClone());
            WritePlaylist(playlist.ToString());

            int starts = 0;
            // Counts only changes into Playing, so each skip is waited for separately.
            EventHandler started = (sender, e) => starts += Player.PlayerState == PlayState.Playing ? 1 : 0;
            Player.PlayStateChanged += started;
            try
            {
                Player.SkipNext();
                RunUntil(() => starts == 1);
                Player.SkipNext();
                RunUntil(() => starts == 2);
            }
            finally
            {
                Player.PlayStateChanged -= started;
            }
            // After the two skips, the duplicate notwithstanding, the track is b.
            Assert.Equal("b", Player.Track.Title);

            // Malformed JSON makes the next skip fail, showing the unexpected-error message
            // exactly once.
            WritePlaylist("[{\"Url\": x}]");
            Player.SkipNext();
            RunUntil(() => CountShown("message: " + Localization.Strings.UnexpectedError) == 1);
            // The agent's named mutex can still be taken within 5 s, so the failed read did not
            // leave it held.
            using (var mutex = Mutex.OpenExisting("MediaDownloaderMutex_322SkullAndBones"))
            {
                Assert.True(mutex.WaitOne(TimeSpan.FromSeconds(5)));
                mutex.ReleaseMutex();
            }
        }

        [Fact]
        public void ATrackNotInThePlaylistStaysOnSkipPreviousAndAnUnreachableOneIsCleared()
        {
            Start();
            Add("a", "b");
            Downloaded.PlayAudioCommand.Execute(Song("a"));
            RunUntil(() => IsPlaying(Song("a")));
            // Writes other.mp3 into storage without adding it to the list, so it is playable but
            // absent from the playlist.
            Finished("other");
            Player.Stop();
            RunUntil(() => Player.PlayerState == PlayState.Stopped);

            Player.Track = new AudioTrack(new Uri("Downloads/other.mp3", UriKind.Relative), "other", null, null, null);
            RunUntil(() => Player.PlayerState == PlayState.Playing && Player.Track.Title == "other");
            // For a track absent from the playlist, skip previous keeps the current track.
            Player.SkipPrevious();
            Player.Pause();
            RunUntil(() => Player.PlayerState == PlayState.Paused);
            Assert.Equal("other", Player.Track.Title);

            Player.Track = new AudioTrack(new Uri("Downloads/missing.mp3", UriKind.Relative), "missing", null, null, null);
            // A relative path with no file behind it clears the track and stops the player.
            RunUntil(() => Player.Track == null && Player.PlayerState == PlayState.Stopped);
            // An absolute ftp address shuts the player down.
            Player.Track = new AudioTrack(new Uri("ftp://example.com/a.mp3"), "a", null, null, null);
            RunUntil(() => Player.PlayerState == PlayState.Shutdown);
        }
    }
}
