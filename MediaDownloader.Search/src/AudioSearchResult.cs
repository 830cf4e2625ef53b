using System.ComponentModel;
using MediaDownloader.Application;

namespace MediaDownloader.Search
{
    /// <summary>
    /// Represend search audio result item.
    /// </summary>
    public class AudioSearchResult : SearchResult, IAudioTrack, INotifyPropertyChanged
    {
        private bool _isPlaying;
        private bool _isSelected;
        private bool _isBuffering;
        private uint _trackPosition;

        /// <summary>
        /// Gets or sets track artist name.
        /// </summary>
        /// <value>
        /// Track artist name.
        /// </value>
        public string Artist { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is playing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is playing; otherwise, <c>false</c>.
        /// </value>
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                if (_isPlaying == value)
                {
                    return;
                }
                _isPlaying = value;
                RaisePropertyChanged("IsPlaying");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is buffering.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is buffering; otherwise, <c>false</c>.
        /// </value>
        public bool IsBuffering
        {
            get { return _isBuffering; }
            set
            {
                if (_isBuffering == value)
                {
                    return;
                }
                _isBuffering = value;
                RaisePropertyChanged("IsBuffering");
                // IsTimelineVisible is derived from IsBuffering, so its change must be announced
                // here too or bound views keep a stale value.
                RaisePropertyChanged("IsTimelineVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is timeline visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is timeline visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsTimelineVisible
        {
            // The timeline shows only while playing and not buffering; IsPlaying's setter does not
            // announce this property, so callers rely on IsBuffering or the setter below to
            // refresh it.
            get { return IsPlaying && ! IsBuffering; }
            // The assigned value is ignored; setting it only forces bindings to re-read the
            // derived getter.
            set { RaisePropertyChanged("IsTimelineVisible"); }
        }

        /// <summary>
        /// Gets or sets the track position.
        /// </summary>
        /// <value>
        /// The track position.
        /// </value>
        public uint TrackPosition
        {
            get { return _trackPosition; }
            set
            {
                if (_trackPosition == value)
                {
                    return;
                }
                _trackPosition = value;
                RaisePropertyChanged("TrackPosition");
            }
        }


        /// <summary>
        /// Resets the audio track.
        /// </summary>
        public void ResetAudioTrack()
        {
            // Setters skip notifications when the value is unchanged, so resetting an already idle
            // track raises only the IsTimelineVisible notification.
            IsSelected = false;
            IsPlaying = false;
            IsBuffering = false;
            IsTimelineVisible = false;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
