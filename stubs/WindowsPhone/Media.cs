// Stand-in for the Windows Phone platform: images, storyboards and the media element. Nothing is drawn:
// a storyboard sets its animations' end values at once, the media element plays on a clock.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace System.Windows
{
    public class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) : this()
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }
    }
}

namespace System.Windows.Media
{
    public abstract class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        internal string TargetName;

        internal PropertyPath TargetProperty;

        public event EventHandler Completed;

        /// <summary>Sets the animated property to its end value.</summary>
        internal virtual void Apply()
        {
        }

        internal void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }

        internal override void Apply()
        {
            // A target name or property that does not resolve is skipped silently here, where the
            // platform's Storyboard.Begin throws.
            object target = Scope == null ? null : Scope.FindName(TargetName);
            PropertyInfo property = target == null || TargetProperty == null ? null : target.GetType().GetProperty(TargetProperty.Path);
            if (property != null && To.HasValue)
            {
                property.SetValue(target, To.Value);
            }
        }
    }

    public class Storyboard : Timeline
    {
        private readonly Collection<Timeline> _children = new Collection<Timeline>();

        public Collection<Timeline> Children
        {
            get { return _children; }
        }

        public static void SetTargetName(Timeline element, string name)
        {
            element.TargetName = name;
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.TargetProperty = path;
        }

        /// <summary>Takes every animation to its end at once; Completed follows on the UI thread.</summary>
        public void Begin()
        {
            foreach (Timeline child in _children)
            {
                child.Apply();
            }
            Deployment.Current.Dispatcher.BeginInvoke(() => RaiseCompleted());
        }
    }
}

namespace System.Windows.Controls
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Playing,
        Paused,
        Stopped
    }

    /// <summary>
    /// Plays a stream on a clock. The length comes from the stream's MP4 movie header (moov/mvhd); a
    /// stream without one cannot be read and fails.
    /// </summary>
    public class MediaElement : FrameworkElement
    {
        private readonly object _sync = new object();

        private TimeSpan _position;

        private DateTime _startedAt;

        private Timer _endTimer;

        private double _volume = 0.5;

        public event RoutedEventHandler MediaOpened;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public event RoutedEventHandler MediaEnded;

        public MediaElementState CurrentState { get; private set; }

        public Duration NaturalDuration { get; private set; }

        public bool IsMuted { get; set; }

        public double Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        public TimeSpan Position
        {
            get
            {
                lock (_sync)
                {
                    TimeSpan position = CurrentState == MediaElementState.Playing ? _position + (DateTime.UtcNow - _startedAt) : _position;
                    return position > NaturalDuration.TimeSpan ? NaturalDuration.TimeSpan : position;
                }
            }
            set
            {
                lock (_sync)
                {
                    _position = value;
                    _startedAt = DateTime.UtcNow;
                }
                ScheduleEnd();
            }
        }

        /// <summary>
        /// There is no thread check here. The platform's MediaElement, like its other UI elements,
        /// throws when used from a thread other than the UI one, while this stub accepts calls from
        /// any thread.
        /// </summary>
        public void SetSource(Stream stream)
        {
            CurrentState = MediaElementState.Opening;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                TimeSpan length;
                try
                {
                    length = ReadLength(stream);
                }
                catch (Exception)
                {
                    CurrentState = MediaElementState.Closed;
                    if (MediaFailed != null)
                    {
                        MediaFailed(this, new ExceptionRoutedEventArgs());
                    }
                    return;
                }
                NaturalDuration = new Duration(length);
                _position = TimeSpan.Zero;
                CurrentState = MediaElementState.Paused;
                if (MediaOpened != null)
                {
                    MediaOpened(this, new RoutedEventArgs());
                }
                // Playback always starts on open, as with the platform's default AutoPlay of true.
                // This stub has no AutoPlay to turn that off.
                Play();
            });
        }

        public void Play()
        {
            lock (_sync)
            {
                _startedAt = DateTime.UtcNow;
                CurrentState = MediaElementState.Playing;
            }
            ScheduleEnd();
        }

        public void Pause()
        {
            lock (_sync)
            {
                _position = Position;
                CurrentState = MediaElementState.Paused;
            }
        }

        /// <summary>Raises MediaEnded on the UI thread when the clock reaches the end.</summary>
        private void ScheduleEnd()
        {
            if (CurrentState != MediaElementState.Playing)
            {
                return;
            }
            TimeSpan left = NaturalDuration.TimeSpan - Position;
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            Timer timer = null;
            timer = new Timer(state => dispatcher.BeginInvoke(() =>
            {
                if (_endTimer == timer && CurrentState == MediaElementState.Playing && Position >= NaturalDuration.TimeSpan)
                {
                    _position = NaturalDuration.TimeSpan;
                    CurrentState = MediaElementState.Stopped;
                    if (MediaEnded != null)
                    {
                        MediaEnded(this, new RoutedEventArgs());
                    }
                }
                else if (_endTimer == timer && CurrentState == MediaElementState.Playing)
                {
                    // The timer can wake a moment before the clock reaches the end: it waits the rest.
                    ScheduleEnd();
                }
            }), null, left < TimeSpan.Zero ? TimeSpan.Zero : left, Timeout.InfiniteTimeSpan);
            Timer old = Interlocked.Exchange(ref _endTimer, timer);
            if (old != null)
            {
                old.Dispose();
            }
        }

        /// <summary>The length in the movie header: boxes of a 32-bit big-endian size and a 4-letter type.</summary>
        private static TimeSpan ReadLength(Stream stream)
        {
            var reader = new BinaryReader(stream);
            long end = stream.Length;
            while (stream.Position + 8 <= end)
            {
                long start = stream.Position;
                long size = ReadUInt32(reader);
                string type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                if (type == "moov")
                {
                    end = start + size;
                    continue;
                }
                if (type == "mvhd")
                {
                    bool wide = reader.ReadByte() == 1;
                    reader.ReadBytes(wide ? 19 : 11);
                    long timescale = ReadUInt32(reader);
                    long duration = wide ? (ReadUInt32(reader) << 32) | ReadUInt32(reader) : ReadUInt32(reader);
                    return TimeSpan.FromSeconds((double)duration / timescale);
                }
                if (size < 8)
                {
                    break;
                }
                stream.Position = start + size;
            }
            throw new InvalidDataException("No movie header in the stream.");
        }

        private static long ReadUInt32(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(4);
            if (bytes.Length < 4)
            {
                throw new EndOfStreamException();
            }
            return ((long)bytes[0] << 24) | ((long)bytes[1] << 16) | ((long)bytes[2] << 8) | bytes[3];
        }
    }
}
