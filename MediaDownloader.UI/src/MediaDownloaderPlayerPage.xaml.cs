/*
 * Plays a media file from isolated storage, whose path comes in the page's query string, under an
 * overlay of play/pause, timeline, volume and mute controls. Once the media element has opened the
 * stream, the MediaOpened handler sizes the timeline and starts a one-second timer. Each tick then
 * copies the playback position into the time label and the slider, unless playback is paused or
 * the user is touching the slider. The paused flag, the timer and the play/pause icon are kept in
 * step by the tap, end and failure handlers. Mute and volume changes are written to application
 * settings and read back when the page is built.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using MediaDownloader.Application;
using MediaDownloader.Localization;
using Microsoft.Phone.Controls;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace MediaDownloader.UI.Controls
{
    public partial class MediaDownloaderPlayerPage: PhoneApplicationPage
    {
        /// <summary>
        /// Drives the position display; it runs only between MediaOpened (or a resumed play) and a
        /// pause-free stop at end, failure or leaving the page.
        /// </summary>
        private readonly DispatcherTimer _playbackTimer = new DispatcherTimer();
        /// <summary>
        /// The file the media element reads, closed when the page is left.
        /// </summary>
        private IsolatedStorageFileStream _fileStream;
        /// <summary>
        /// True while the button offers "play": set by a pause tap and by MediaEnded, and read by
        /// both the tap handler and the timer tick.
        /// </summary>
        private bool _mediaPaused;
        private bool _playbackControlAreaVisible;
        private bool _playbackVolumeSliderShown;
        /// <summary>
        /// True while a pointer is over the timeline slider; it switches the slider from display
        /// mode, fed by the timer, to seek mode, fed by the user.
        /// </summary>
        private bool _isPlaybackTimelineCaptured;
        private readonly Storyboard _showPlaybackControlAreaStoryboard;
        private readonly Storyboard _hidePlaybackControlAreaStoryboard;
        private readonly Storyboard _showPlaybackVolumeSliderStoryboard;
        private readonly Storyboard _hidePlaybackVolumeSliderStoryboard;

        public MediaDownloaderPlayerPage()
        {
            InitializeComponent();
            
            // A missing or mistyped resource leaves the field null, and the matching Begin call
            // would then throw.
            _showPlaybackControlAreaStoryboard = Resources["ShowPlaybackControlArea"] as Storyboard;
            _hidePlaybackControlAreaStoryboard = Resources["HidePlaybackControlArea"] as Storyboard;
            _showPlaybackVolumeSliderStoryboard = Resources["ShowPlaybackVolumeSlider"] as Storyboard;
            _hidePlaybackVolumeSliderStoryboard = Resources["HidePlaybackVolumeSlider"] as Storyboard;
            
            _playbackTimer.Tick += _playbackTimer_Tick;
            _playbackTimer.Interval = TimeSpan.FromSeconds(1);

            // Runs after InitializeComponent because it writes to the named media element, slider
            // and labels.
            RestoreSavedSettings();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            
            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The stream outlives the using block because the media element keeps reading
                    // from it after SetSource returns; it is closed in OnNavigatedFrom. A missing
                    // "path" query key throws KeyNotFoundException, which this catch does not handle.
                    _fileStream = new IsolatedStorageFileStream(NavigationContext.QueryString["path"], FileMode.Open, FileAccess.Read, storage);
                    mediaPlayback.SetSource(_fileStream);
                }
            }
            catch (IsolatedStorageException)
            {
                // The box is shown without a callback, so going back does not wait for the user to
                // dismiss it.
                XNAMessageBox.ShowAsync(Strings.Ooops, Strings.PlayError, new[] { Strings.Ok }, 0, XNAMessageBoxIcon.Error, null, null);
                NavigationService.GoBack();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Coming back opens the file and starts the timer again (OnNavigatedTo, MediaOpened).
            _playbackTimer.Stop();
            if (_fileStream != null)
            {
                _fileStream.Dispose();
                _fileStream = null;
            }
        }

        private void mediaPlayback_PlayPause(Object sender, GestureEventArgs e)
        {
            // Marking the gesture handled keeps it from also reaching parent elements' tap
            // handlers, such as the one that toggles the control area.
            e.Handled = true;

            if (_mediaPaused)
            {
                mediaPlayback.Play();
                // The timer stops at the media's end, so playing again starts it again.
                _playbackTimer.Start();
                
                _mediaPaused = false;
                playPauseButonIcon.Source = new BitmapImage(new Uri("/Resources/Images/appbar.transport.pause.rest.png", UriKind.Relative));
            }
            else
            {
                mediaPlayback.Pause();

                _mediaPaused = true;
                playPauseButonIcon.Source = new BitmapImage(new Uri("/Resources/Images/appbar.transport.play.rest.png", UriKind.Relative));
            }
        }

        private void mediaPlayback_MediaFailed(Object sender, ExceptionRoutedEventArgs e)
        {
            // The timer may never have started if the media failed before opening.
            if (_playbackTimer.IsEnabled)
            {
                _playbackTimer.Stop();
            }

            // Leaving the page runs OnNavigatedFrom, which disposes the stream.
            NavigationService.GoBack();
        }

        private void mediaPlayback_Tap(Object sender, GestureEventArgs e)
        {
            // Each tap flips the overlay between shown and hidden, tracked by the flag rather than
            // read back from the animation's state.
            if (_playbackControlAreaVisible)
            {
                _hidePlaybackControlAreaStoryboard.Begin();
                _playbackControlAreaVisible = false;
            }
            else
            {
                _showPlaybackControlAreaStoryboard.Begin();
                _playbackControlAreaVisible = true;
            }
        }

        private void mediaPlayback_MediaOpened(Object sender, RoutedEventArgs e)
        {
            // The slider works in ticks so that its value converts straight to a TimeSpan; for 10
            // minutes of media Maximum is 6,000,000,000 and Step is 60,000,000 ticks, which is 6
            // seconds.
            playbackTimelineSlider.Maximum = mediaPlayback.NaturalDuration.TimeSpan.Ticks;
            playbackTimelineSlider.Step = playbackTimelineSlider.Maximum / 100;

            // Hours are shown only when nonzero: 3 min 7 s gives "03:07", 1 h 2 min 5 s gives
            // "01:02:05".
            String duration = mediaPlayback.NaturalDuration.TimeSpan.Hours == 0 ? String.Format("{0:d2}:{1:d2}", mediaPlayback.NaturalDuration.TimeSpan.Minutes, mediaPlayback.NaturalDuration.TimeSpan.Seconds) : String.Format("{0:d2}:{1:d2}:{2:d2}", mediaPlayback.NaturalDuration.TimeSpan.Hours, mediaPlayback.NaturalDuration.TimeSpan.Minutes, mediaPlayback.NaturalDuration.TimeSpan.Seconds);
            playbackDuration.Text = duration;

            _playbackTimer.Start();
        }

        private void mediaPlayback_MediaEnded(Object sender, RoutedEventArgs e)
        {
            _playbackTimer.Stop();

            // At the end the button offers play, so the first tap plays again.
            _mediaPaused = true;
            playPauseButonIcon.Source = new BitmapImage(new Uri("/Resources/Images/appbar.transport.play.rest.png", UriKind.Relative));
        }

        private void playbackVolumeButton_Tap(Object sender, GestureEventArgs e)
        {
            e.Handled = true;

            // Like the overlay, the volume slider's state is kept in a flag that is flipped before
            // its animation starts.
            if (_playbackVolumeSliderShown)
            {
                _playbackVolumeSliderShown = false;
                _hidePlaybackVolumeSliderStoryboard.Begin();
            }
            else
            {
                _playbackVolumeSliderShown = true;
                _showPlaybackVolumeSliderStoryboard.Begin();
            }
        }

        private void playbackVolumeButton_DoubleTap(Object sender, GestureEventArgs e)
        {
            e.Handled = true;

            if (mediaPlayback.IsMuted)
            {
                mediaPlayback.IsMuted = false;
                playbackSoundIcon.Source = new BitmapImage(new Uri("/Resources/Images/sound.on.png", UriKind.Relative));
            }
            else
            {
                mediaPlayback.IsMuted = true;
                playbackSoundIcon.Source = new BitmapImage(new Uri("/Resources/Images/sound.muted.png", UriKind.Relative));
            }

            // Stored under the key that RestoreSavedSettings reads, so the mute state carries over
            // to the next time the page opens.
            IsolatedStorageSettings.ApplicationSettings.Set("MediaPlayerIsSoundMuted", mediaPlayback.IsMuted);
        }

        private void playbackVolumeSlider_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            mediaPlayback.Volume = e.NewValue;
            // The cast truncates: a volume of 0.755 shows "75%".
            playbackPercentedVolumeLevel.Text = (int)(e.NewValue * 100) + "%";
            IsolatedStorageSettings.ApplicationSettings.Set("MediaPlayerVolume", e.NewValue);
        }

        /// <summary>
        /// Setting the height to NaN makes it Auto, so once the show animation ends the area sizes
        /// to its content instead of keeping the animated fixed height.
        /// </summary>
        private void ShowPlaybackControlArea_Completed(Object sender, EventArgs e)
        {
            // Allow scaling up
            playbackControlArea.Height = Double.NaN;
        }

        private void playbackTimelineSlider_MouseEnter(Object sender, MouseEventArgs e)
        {
            _isPlaybackTimelineCaptured = true;
        }

        private void playbackTimelineSlider_MouseLeave(Object sender, MouseEventArgs e)
        {
            _isPlaybackTimelineCaptured = false;
        }

        private void playbackTimelineSlider_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            // The timer also sets Value, which raises this event; seeking only while the pointer
            // is over the slider keeps those updates from feeding back into a seek.
            if (_isPlaybackTimelineCaptured)
            {
                mediaPlayback.Position = TimeSpan.FromTicks((Int64)(e.NewValue));
                UpdateMediaPlayingTime();
            }
        }

        private void playbackVolumeSlider_Tap(Object sender, GestureEventArgs e)
        {
            e.Handled = true;
        }

        private void playbackTimelineSlider_Tap(Object sender, GestureEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Skipped while the slider is captured so the timer does not pull the thumb away from the
        /// user's drag.
        /// </summary>
        private void _playbackTimer_Tick(Object sender, EventArgs e)
        {
            if (!_mediaPaused && !_isPlaybackTimelineCaptured)
            {
                UpdateMediaPlayingTime();

                playbackTimelineSlider.Value = mediaPlayback.Position.Ticks;
            }
        }

        private void RestoreSavedSettings()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

            if (settings.Contains("MediaPlayerIsSoundMuted"))
            {
                // Restores the mute state along with its icon; without a saved key the element
                // keeps its default and the XAML icon stays.
                mediaPlayback.IsMuted = settings.Get<Boolean>("MediaPlayerIsSoundMuted");

                playbackSoundIcon.Source = mediaPlayback.IsMuted ? new BitmapImage(new Uri("/Resources/Images/sound.muted.png", UriKind.Relative)) : new BitmapImage(new Uri("/Resources/Images/sound.on.png", UriKind.Relative));
            }
            if (settings.Contains("MediaPlayerVolume"))
            {
                Double volume = settings.Get<Double>("MediaPlayerVolume");
                mediaPlayback.Volume = volume;
                playbackVolumeSlider.Value = volume;
                playbackPercentedVolumeLevel.Text = (int)(volume * 100) + "%";
            }
            else
            {
                // With no saved volume, the slider and label mirror the element's own default
                // volume.
                playbackVolumeSlider.Value = mediaPlayback.Volume;
                playbackPercentedVolumeLevel.Text = (int)(mediaPlayback.Volume * 100) + "%";
            }
        }

        private void UpdateMediaPlayingTime()
        {
            // Uses the same mm:ss or hh:mm:ss rule as the duration label in MediaOpened.
            String position = mediaPlayback.Position.Hours == 0 ? String.Format("{0:d2}:{1:d2}", mediaPlayback.Position.Minutes, mediaPlayback.Position.Seconds) : String.Format("{0:d2}:{1:d2}:{2:d2}", mediaPlayback.Position.Hours, mediaPlayback.Position.Minutes, mediaPlayback.Position.Seconds);
            playbackDurationSincePlaying.Text = position;
        }
    }
}
