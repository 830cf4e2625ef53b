using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Threading;
using Microsoft.Phone.BackgroundAudio;
using Newtonsoft.Json;
using MediaDownloader.Debug;

namespace MediaDownloader.AudioPlaybackAgent
{
    /// <summary>
    /// An audio player agent. A player agent inherits from AudioPlayerAgent and reports the player state changes and user actions that need to be handled.
    /// </summary>
    /// <remarks>
    /// To ensure that the app is responsive, and that battery life is not adversely affected,
    /// agent code that services player events (PlayStateChanged, UserAction, and Error) must complete its work and
    /// return within 15 seconds. Note that only actions that make use of Play, Skip, or Stop need to complete within 15 seconds.
    /// 
    /// To perform a long sequence of work in response to a task, use the NotifyComplete method as soon as possible rather
    /// than attempting to do all of the work in the method that handles the task.
    /// </remarks>
    public class AudioPlayer : AudioPlayerAgent
    {
        #region Constants and Static Fields

        /// <summary>
        /// Named mutex, so the same lock is seen by any process that opens it by this name; it
        /// guards reading the playlist file against writes to it.
        /// </summary>
        private const string PlaylistMutexName = "MediaDownloaderMutex_322SkullAndBones";

        private const string PlaylistLocation = @"Data\Playlist.json";

        /// <summary>
        /// Statics live as long as the agent process, so the playlist cache and track index carry
        /// over from one agent instance to the next; volatile makes one instance's setting of the
        /// flag visible to a thread that checks it later.
        /// </summary>
        private static volatile bool _classInitialized;

        /// <summary>
        /// -1 means "position unknown": the skip helpers then find the current track by its source
        /// string before moving.
        /// </summary>
        private static int _trackPlaylistIndex = -1;

        private static Mutex _playlistMutex;

        private static List<AudioTrack> _playlist;

        private static DateTimeOffset _playlistCreationTime;

        public const string TrackStateBuffering = "Buffering";

        public const string TrackStatePlaying = "Playing";

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new AudioPlayer instance.
        /// </summary>
        public AudioPlayer()
        {
            Log.Trace("CALL AudioPlayer.ctor()");

            // Setup runs only on the first construction in this process; later instances reuse the
            // mutex and the cached playlist.
            if (!_classInitialized)
            {
                _classInitialized = true;

                _playlistMutex = new Mutex(false, PlaylistMutexName);

                Log.Debug("AudioPlayer class initialized");

                // The handler is attached on the dispatcher thread, not on the thread running this
                // constructor.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        // Subscribe to the managed exception handler
                        System.Windows.Application.Current.UnhandledException += AudioPlayer_UnhandledException;
                    });
            }

            // Wait for file existing and read write permissions
            _playlistMutex.WaitOne();
            try
            {
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // With no file, the cached playlist, if any, stays as it was.
                    if (storage.FileExists(PlaylistLocation))
                    {
                        // Check the playlist file timestamp...
                        var creationTime = storage.GetCreationTime(PlaylistLocation);

                        // If is not cached or the file is newer, should read file and reload playlist
                        if (_playlist == null || creationTime > _playlistCreationTime)
                        {
                            // Read file
                            using (var stream = storage.OpenFile(PlaylistLocation, FileMode.Open))
                            using (var reader = new StreamReader(stream))
                            using (var jsonReader = new JsonTextReader(reader))
                            {
                                var tracks = new List<MediaDownloader.Application.AudioTrack>();
                                // Only objects are turned into tracks, so array and other tokens
                                // around them are passed over.
                                while (jsonReader.Read())
                                {
                                    if (jsonReader.TokenType == JsonToken.StartObject)
                                    {
                                        var track = new MediaDownloader.Application.AudioTrack();
                                        track.ReadJson(jsonReader);
                                        tracks.Add(track);
                                    }
                                }

                                // Reload playlist
                                _playlist = new List<AudioTrack>(tracks.Count);
                                foreach (var track in tracks)
                                {
                                    // Only the URL, title and artist are carried over; album and album
                                    // art are left null.
                                    _playlist.Add(new AudioTrack(new Uri(track.Url, UriKind.RelativeOrAbsolute),
                                                                 track.Title,
                                                                 track.Artist,
                                                                 null,
                                                                 null));
                                }

                                _playlistCreationTime = creationTime;

                                // The old index may point at a different track in the new list, so it
                                // is cleared and found again by source.
                                _trackPlaylistIndex = -1;

                                Log.Debug("AudioPlayer.ctor() => Playlist updated");
                            }
                        }
                    }
                }
            }
            finally
            {
                // Released however the read ends; the handle stays open for the life of the process.
                _playlistMutex.ReleaseMutex();
            }
        }

        private void AudioPlayer_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            Log.Trace("CALL AudioPlayer.AudioPlayer_UnhandledException(object, ApplicationUnhandledExceptionEventArgs)");

            // Log exception
            Log.Debug(e.ExceptionObject.Message);

            // Force the debug breakpoint
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        #endregion
        #region Methods

        /// <summary>
        /// Called when the PlayState changes for the Audio Agent Playback
        /// </summary>
        protected override void OnPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState)
        {
            Log.Trace("CALL AudioPlayer.OnPlayStateChanged(BackgroundAudioPlayer, AudioTrack, PlayState)");
            Log.Debug("  PlayState => " + playState);

            switch (playState)
            {
                case PlayState.TrackEnded:
                    // Continuing in list order: when the last track ends, the first track is
                    // returned.
                    player.Track = GetNextTrack(track);
                    break;
                case PlayState.TrackReady:
                    // The index is refreshed from the track the player really loaded, so the skip
                    // helpers move from that track.
                    _trackPlaylistIndex = GetTrackPlaylistIndex(track);
                    Log.Debug("  Track index "+_trackPlaylistIndex);
                    // Force play volume to assure a volume against inactive UI that has lost the volume controls
                    if (player.Volume < 1)
                        player.Volume = 1;
                    // Start play
                    player.Play();
                    break;
                case PlayState.BufferingStarted:
                    // The Tag is set between BeginEdit and EndEdit so that the change is saved on
                    // the track the player holds.
                    track.BeginEdit();
                    track.Tag = TrackStateBuffering;
                    track.EndEdit();
                    break;
                case PlayState.BufferingStopped:
                    track.BeginEdit();
                    track.Tag = TrackStatePlaying;
                    track.EndEdit();
                    break;
                case PlayState.Unknown:
                case PlayState.Stopped:
                case PlayState.Paused:
                case PlayState.Playing:
                case PlayState.Rewinding:
                case PlayState.FastForwarding:
                case PlayState.Shutdown:
                case PlayState.Error:
                    break;
            }

            // Every handled event must end with NotifyComplete, or the agent is not told the work
            // is done.
            NotifyComplete();
        }

        /// <summary>
        /// Called when the user requests an action using application/system provided UI
        /// </summary>
        protected override void OnUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param)
        {
            Log.Trace("CALL AudioPlayer.OnUserAction(BackgroundAudioPlayer, AudioTrack, UserAction, object)");
            Log.Debug("  UserAction => " + action);

            switch (action)
            {
                case UserAction.Play:
                    // Play is not called again on a track that is already playing.
                    if (player.PlayerState != PlayState.Playing)
                    {
                        player.Play();
                    }
                    break;
                case UserAction.Stop:
                    player.Stop();
                    break;
                case UserAction.Pause:
                    player.Pause();
                    break;
                case UserAction.FastForward:
                    player.FastForward();
                    break;
                case UserAction.Rewind:
                    player.Rewind();
                    break;
                case UserAction.Seek:
                    // For Seek, param holds a TimeSpan; any other type makes this cast throw.
                    player.Position = (TimeSpan)param;
                    break;
                case UserAction.SkipNext:
                    player.Track = GetNextTrack(track);
                    break;
                case UserAction.SkipPrevious:
                    var previousTrack = GetPreviousTrack(track);
                    // Null means the current track is not in the playlist, so the player keeps its
                    // track.
                    if (previousTrack != null)
                    {
                        player.Track = previousTrack;
                    }
                    break;
            }

            NotifyComplete();
        }

        /// <summary>
        /// Called whenever there is an error with playback.
        /// </summary>
        protected override void OnError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
        {
            Log.Trace("CALL AudioPlayer.OnError(BackgroundAudioPlayer, AudioTrack, Exception, bool)");

            Log.Debug(error.Message);

            // A fatal error ends the agent with Abort, and NotifyComplete is not called. Any other
            // error clears the track and finishes normally.
            if (isFatal)
            {
                Abort();
            }
            else
            {
                player.Track = null;
                NotifyComplete();
            }
        }

        /// <summary>
        /// Called when the agent request is cancelled
        /// </summary>
        protected override void OnCancel()
        {
            Log.Trace("CALL AudioPlayer.OnCancel()");
        }

        #endregion

        #region Private Methods

        private AudioTrack GetNextTrack(AudioTrack track)
        {
            Log.Trace("CALL AudioPlayer.GetNextTrack(AudioTrack)");

            if (_trackPlaylistIndex == -1)
            {
                // Tracks are matched by their source string alone. If two entries share one
                // source, the first is taken.
                var searchTrack = _playlist.FirstOrDefault(t => t.Source.OriginalString == track.Source.OriginalString);
                // A track not found in the list gives null, and the caller passes that on to the
                // player.
                if (searchTrack == null) return null;
                _trackPlaylistIndex = _playlist.IndexOf(searchTrack);
            }

            // Move to next track
            var nextTrack = (++_trackPlaylistIndex >= _playlist.Count ? _playlist[0] : _playlist[_trackPlaylistIndex]);

            // Update next track to Buffering state
            nextTrack.BeginEdit();
            // The new track is marked Buffering before it is handed back, so it shows that state
            // before the player raises BufferingStarted.
            nextTrack.Tag = TrackStateBuffering;
            nextTrack.EndEdit();

            return nextTrack;
        }

        private AudioTrack GetPreviousTrack(AudioTrack track)
        {
            Log.Trace("CALL AudioPlayer.GetPreviousTrack(AudioTrack)");

            if (_trackPlaylistIndex == -1)
            {
                var searchTrack = _playlist.FirstOrDefault(t => t.Source.OriginalString == track.Source.OriginalString);
                if (searchTrack == null) return null;
                _trackPlaylistIndex = _playlist.IndexOf(searchTrack);
            }

            // Move to previous track
            var previousTrack = (--_trackPlaylistIndex < 0 ? _playlist.Last() : _playlist[_trackPlaylistIndex]);

            // Update previous track to Buffering state
            previousTrack.BeginEdit();
            previousTrack.Tag = TrackStateBuffering;
            previousTrack.EndEdit();

            return previousTrack;
        }

        private int GetTrackPlaylistIndex(AudioTrack track)
        {
            // A missing or empty playlist gives -1, the same result as a track that is not found.
            if (_playlist == null || _playlist.Count == 0)
                return -1;

            // The index held is kept while it points at an entry of this source, so a source listed
            // twice moves on to the entry after it.
            if (_trackPlaylistIndex >= 0 && _trackPlaylistIndex < _playlist.Count &&
                _playlist[_trackPlaylistIndex].Source.OriginalString == track.Source.OriginalString)
                return _trackPlaylistIndex;

            var searchTrack = _playlist.FirstOrDefault(t => t.Source.OriginalString == track.Source.OriginalString);
            if (searchTrack == null) return -1;
            
            return _playlist.IndexOf(searchTrack);
        }

        #endregion
    }
}
