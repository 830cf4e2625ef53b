/*
 * Adds audio-playback state to a finished download so it can serve as a track through IAudioTrack.
 * Title, Artist and Url are read from the wrapped download and refuse assignment. The playback
 * flags, position and duration are plain notifying properties set from outside. Changing
 * IsSelected also broadcasts a message carrying this item so the list can switch its item
 * template, and ResetAudioTrack clears the playback flags.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using MediaDownloader.Application;
using MediaDownloader.Downloader.Model;
using MediaDownloader.Downloader.Types;
using MediaDownloader.Localization;
using MediaDownloader.Messages;
using MediaDownloader.UI.Controls;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Tasks;
using Serialization;

namespace MediaDownloader.ViewModel
{
    /// <summary>
    /// This class names itself as its serializer. The inherited Deserialize creates an instance of
    /// GetType(), so it rebuilds an audio view model rather than the base type.
    /// </summary>
    [Serializer(typeof (FinishedAudioDownloadViewModel))]
    public class FinishedAudioDownloadViewModel : FinishedDownloadViewModel, IAudioTrack
    {
        #region Fields

        private bool _isPlaying;
        private bool _isSelected;
        private bool _isBuffering;
        private bool _isTimelineVisible;
        private uint _trackPosition;
        private uint _duration;

        #endregion

        #region Public properties

        public uint Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                if (_duration == value)
                {
                    return;
                }
                _duration = value;
                RaisePropertyChanged("Duration");
            }
        }

        #endregion

        #region Constructors & destructors

        /// <summary>
        /// Needed for that reflective creation. The wrapped download is filled in afterwards by
        /// Deserialize or ReadJson, so members reading FinishedDownload fail until then.
        /// </summary>
        public FinishedAudioDownloadViewModel()
        {
        }

        public FinishedAudioDownloadViewModel(MediaDownloader.Downloader.Model.ActiveDownload activeDownload) : base(activeDownload)
        {
        }

        #endregion

        #region Implementation of IAudioTrack

        public string Artist
        {
            // Media info that isn't AudioInfo yields an empty artist rather than null.
            get { return FinishedDownload.MediaInfo is AudioInfo ? ((AudioInfo)FinishedDownload.MediaInfo).Artist : string.Empty; }
            // Track metadata comes only from the download, so any assignment throws.
            set { throw new NotSupportedException(); }
        }

        public bool IsPlaying
        {
            get
            {
                return _isPlaying;
            }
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

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
                // Sent only on an actual change and after the property notification, so listeners
                // already see the new IsSelected value.
                Messenger.Default.Send<ChangeMediaItemDataTemplateMessage>(
                    new ChangeMediaItemDataTemplateMessage {Item = this});
            }
        }

        public bool IsBuffering
        {
            get
            {
                return _isBuffering;
            }
            set
            {
                if (_isBuffering == value)
                {
                    return;
                }
                _isBuffering = value;
                RaisePropertyChanged("IsBuffering");
            }
        }

        public bool IsTimelineVisible
        {
            get
            {
                return _isTimelineVisible;
            }
            set
            {
                if (_isTimelineVisible == value)
                {
                    return;
                }
                _isTimelineVisible = value;
                RaisePropertyChanged("IsTimelineVisible");
            }
        }

        public uint TrackPosition
        {
            get
            {
                return _trackPosition;
            }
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

        public string Title
        {
            get { return FinishedDownload.MediaInfo.Title; }
            set { throw new NotSupportedException(); }
        }

        public string Url
        {
            // The track's location is the downloaded file's isolated-storage path.
            get { return IsolatedStorageFileLocation; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Only the four state flags are cleared, each notifying only if it was set; TrackPosition
        /// and Duration keep their values. Clearing a selected item also sends the template
        /// message.
        /// </summary>
        public void ResetAudioTrack()
        {
            IsSelected = false;
            IsPlaying = false;
            IsBuffering = false;
            IsTimelineVisible = false;
        }

        #endregion
    }
}
