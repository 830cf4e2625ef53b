// Stand-in for the Windows Phone platform: background audio. The player renders no sound; it keeps the
// track, state, position (running in real time while playing, to the track's end) and volume, and as
// the phone does it hands what the user asks (play, pause, stop, skip, seek) and what befalls the track
// (ready, ended, failed) to the audio agent, one call at a time on the player's own thread.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Threading;
using System.Windows;

namespace Microsoft.Phone.BackgroundAudio
{
    public enum PlayState
    {
        Unknown,
        Stopped,
        Paused,
        Playing,
        BufferingStarted,
        BufferingStopped,
        TrackReady,
        TrackEnded,
        Rewinding,
        FastForwarding,
        Shutdown,
        Error
    }

    public enum UserAction
    {
        Stop = 1,
        Pause,
        Play,
        SkipNext,
        SkipPrevious,
        FastForward,
        Rewind,
        Seek
    }

    [Flags]
    public enum EnabledPlayerControls
    {
        /// <summary>
        /// Only All is named in this stub; the phone's enum also has a flag for each control (None,
        /// SkipNext, SkipPrevious, FastForward, Rewind, Pause), which All combines.
        /// </summary>
        All = 31
    }

    public class AudioTrack
    {
        public AudioTrack(Uri source, string title, string artist, string album, Uri albumArt)
            : this(source, title, artist, album, albumArt, null, EnabledPlayerControls.All)
        {
        }

        /// <summary>
        /// Only the source, title and tag are kept in this stub; the artist, album, album art and
        /// enabled controls are dropped, whereas the phone's AudioTrack keeps them as its Artist,
        /// Album, AlbumArt and PlayerControls properties.
        /// </summary>
        public AudioTrack(Uri source, string title, string artist, string album, Uri albumArt, string tag, EnabledPlayerControls enabledControls)
        {
            Source = source;
            Title = title;
            Tag = tag;
        }

        public Uri Source { get; private set; }

        public string Title { get; set; }

        public string Tag { get; set; }

        /// <summary>Known once the player has loaded the track.</summary>
        public TimeSpan Duration { get; internal set; }

        /// <summary>
        /// BeginEdit and EndEdit do nothing in this stub, and Title and Tag can be set at any time;
        /// on the phone, a track's properties may be changed only between BeginEdit and EndEdit,
        /// and setting one outside them throws.
        /// </summary>
        public void BeginEdit()
        {
        }

        public void EndEdit()
        {
        }
    }

    /// <summary>The base of the app's audio agent; the player makes a new instance for each call.</summary>
    public abstract class AudioPlayerAgent
    {
        protected virtual void OnPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState)
        {
            NotifyComplete();
        }

        protected virtual void OnUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param)
        {
            NotifyComplete();
        }

        protected virtual void OnError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
        {
            NotifyComplete();
        }

        protected virtual void OnCancel()
        {
        }

        /// <summary>The call's work is done; calls run one at a time, so nothing waits for this.</summary>
        protected void NotifyComplete()
        {
        }

        /// <summary>The agent cannot go on: the player shuts down.</summary>
        protected void Abort()
        {
            BackgroundAudioPlayer.Instance.Close();
        }

        internal void PlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState)
        {
            OnPlayStateChanged(player, track, playState);
        }

        internal void UserActionRequested(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param)
        {
            OnUserAction(player, track, action, param);
        }

        internal void Error(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
        {
            OnError(player, track, error, isFatal);
        }
    }

    public sealed class BackgroundAudioPlayer
    {
        /// <summary>Bytes a second the stand-in takes a source to hold (128 kbit/s), to know its duration.</summary>
        private const double BytesPerSecond = 16000;

        private static readonly BackgroundAudioPlayer CurrentPlayer = new BackgroundAudioPlayer();

        /// <summary>True on the player's thread while an agent call runs: the agent's calls act at once.</summary>
        [ThreadStatic]
        private static bool _inAgent;

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        private readonly Stopwatch _clock = new Stopwatch();

        private volatile AudioTrack _track;

        private volatile bool _ready;

        private PlayState _state = PlayState.Unknown;

        private TimeSpan _position;

        private double _volume = 0.85;

        private Timer _endTimer;

        private int _generation;

        private BackgroundAudioPlayer()
        {
            var thread = new Thread(() =>
                {
                    foreach (Action action in _queue.GetConsumingEnumerable())
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception ex)
                        {
                            Application.RaiseUnhandledException(ex);
                        }
                    }
                });
            thread.IsBackground = true;
            thread.Name = "BackgroundAudioPlayer";
            thread.Start();
        }

        public static BackgroundAudioPlayer Instance
        {
            get { return CurrentPlayer; }
        }

        /// <summary>The agent class the phone runs for the player (named in WMAppManifest.xml); set by the host or a test.</summary>
        public static Type AgentType { get; set; }

        public event EventHandler PlayStateChanged;

        public PlayState PlayerState
        {
            get { return _state; }
        }

        public AudioTrack Track
        {
            get { return _track; }
            set
            {
                _track = value;
                _ready = false;
                _queue.Add(() => Load(value));
            }
        }

        public TimeSpan Position
        {
            get
            {
                AudioTrack track = _track;
                TimeSpan position = _position + _clock.Elapsed;
                return _ready && track != null && position > track.Duration ? track.Duration : position;
            }
            set { Request(UserAction.Seek, value, () => Seek(value)); }
        }

        public double Volume
        {
            get { return _volume; }
            set { _volume = Math.Max(0, Math.Min(1, value)); }
        }

        public void Play()
        {
            Request(UserAction.Play, null, StartPlaying);
        }

        public void Pause()
        {
            Request(UserAction.Pause, null, () =>
                {
                    _position = Position;
                    Halt();
                    SetState(PlayState.Paused);
                });
        }

        public void Stop()
        {
            Request(UserAction.Stop, null, () =>
                {
                    _position = TimeSpan.Zero;
                    Halt();
                    SetState(PlayState.Stopped);
                });
        }

        /// <summary>
        /// In this stub, fast-forwarding and rewinding only change the state, and the clock keeps
        /// running at normal speed; the phone's player moves through the track quickly.
        /// </summary>
        public void FastForward()
        {
            Request(UserAction.FastForward, null, () => SetState(PlayState.FastForwarding));
        }

        public void Rewind()
        {
            Request(UserAction.Rewind, null, () => SetState(PlayState.Rewinding));
        }

        /// <summary>
        /// With no AgentType set, skipping does nothing in this stub; on the phone, the skip goes
        /// to the app's audio agent, which picks the track.
        /// </summary>
        public void SkipNext()
        {
            Request(UserAction.SkipNext, null, () => { });
        }

        public void SkipPrevious()
        {
            Request(UserAction.SkipPrevious, null, () => { });
        }

        public void Close()
        {
            _track = null;
            _ready = false;
            _queue.Add(() =>
                {
                    _position = TimeSpan.Zero;
                    Halt();
                    SetState(PlayState.Shutdown);
                });
        }

        /// <summary>The agent's own calls act at once; the app's go to the agent as user actions.</summary>
        private void Request(UserAction action, object param, Action direct)
        {
            if (_inAgent)
            {
                direct();
            }
            else if (AgentType == null)
            {
                _queue.Add(direct);
            }
            else
            {
                _queue.Add(() => RunAgent(agent => agent.UserActionRequested(this, _track, action, param)));
            }
        }

        private void RunAgent(Action<AudioPlayerAgent> call)
        {
            Type type = AgentType;
            if (type == null)
            {
                return;
            }
            _inAgent = true;
            try
            {
                call((AudioPlayerAgent)Activator.CreateInstance(type));
            }
            finally
            {
                _inAgent = false;
            }
        }

        private void SetState(PlayState state)
        {
            _state = state;
            AudioTrack track = _track;
            EventHandler handler = PlayStateChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            _queue.Add(() => RunAgent(agent => agent.PlayStateChanged(this, track, state)));
        }

        private void Load(AudioTrack track)
        {
            if (track != _track)
            {
                return;
            }
            _position = TimeSpan.Zero;
            Halt();
            if (track == null)
            {
                SetState(PlayState.Stopped);
                return;
            }
            SetState(PlayState.BufferingStarted);
            long length;
            try
            {
                length = Measure(track.Source);
            }
            catch (Exception ex)
            {
                if (track == _track)
                {
                    // A source that cannot be reached is an error of the track; one the player cannot play at all is fatal.
                    bool isFatal = !(ex is IOException || ex is HttpRequestException || ex is UnauthorizedAccessException);
                    SetState(PlayState.Error);
                    _queue.Add(() => RunAgent(agent => agent.Error(this, track, ex, isFatal)));
                }
                return;
            }
            if (track != _track)
            {
                return;
            }
            track.Duration = TimeSpan.FromSeconds(length / BytesPerSecond);
            _ready = true;
            SetState(PlayState.BufferingStopped);
            SetState(PlayState.TrackReady);
        }

        /// <summary>The length of the source: a file of isolated storage (relative) or an HTTP(S) address.</summary>
        private static long Measure(Uri source)
        {
            if (!source.IsAbsoluteUri)
            {
                return new FileInfo(IsolatedStorageFile.GetFullPath(source.OriginalString)).Length;
            }
            if (source.Scheme != Uri.UriSchemeHttp && source.Scheme != Uri.UriSchemeHttps)
            {
                throw new NotSupportedException("The player cannot play from " + source.Scheme + " addresses.");
            }
            using (var client = new HttpClient())
            {
                // The whole source is downloaded only to learn its length, whereas the phone's
                // player streams it.
                return client.GetByteArrayAsync(source).GetAwaiter().GetResult().Length;
            }
        }

        private void StartPlaying()
        {
            if (!_ready || _state == PlayState.Playing)
            {
                return;
            }
            _clock.Restart();
            ScheduleEnd();
            SetState(PlayState.Playing);
        }

        private void Seek(TimeSpan position)
        {
            _position = position;
            if (_clock.IsRunning)
            {
                _clock.Restart();
                ScheduleEnd();
            }
        }

        private void ScheduleEnd()
        {
            Timer old = _endTimer;
            if (old != null)
            {
                old.Dispose();
            }
            int generation = ++_generation;
            AudioTrack track = _track;
            TimeSpan left = track.Duration - Position;
            _endTimer = new Timer(state => _queue.Add(() =>
                {
                    if (generation == _generation)
                    {
                        _position = track.Duration;
                        Halt();
                        SetState(PlayState.TrackEnded);
                    }
                }), null, left > TimeSpan.Zero ? left : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Stops the clock and forgets the track's end.</summary>
        private void Halt()
        {
            _clock.Reset();
            _generation++;
            Timer timer = _endTimer;
            _endTimer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }
    }
}
