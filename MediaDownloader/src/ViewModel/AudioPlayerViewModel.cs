/*
 * Drives the phone's background audio player from a list of tracks and keeps the selected track's
 * marks (playing, buffering, timeline) in step with the player's state. PlayPause either toggles
 * the track already loaded or loads a new one. PlayStateChanged events then update the track held
 * in the shared SelectedAudio field. A half-second timer runs while a track is selected and the
 * view is active. Every change to a track's flags is posted to the UI dispatcher.
 */
using System;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.BackgroundAudio;
using AudioTrack = Microsoft.Phone.BackgroundAudio.AudioTrack;
using MediaDownloader.Application;
using MediaDownloader.Debug;
using MediaDownloader.Localization;
using MediaDownloader.Messages;
using Newtonsoft.Json;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;

namespace MediaDownloader.ViewModel
{
	/// <summary>
	/// Subclasses supply the playlist update, the timer tick handling and the tracklist cleanup
	/// that this class calls or expects.
	/// </summary>
	public abstract class AudioPlayerViewModel : MediaDownloaderViewModelBase
	{
		protected const string PlaylistMutexName = "MediaDownloaderMutex_322SkullAndBones";
		protected const string PlaylistLocation = @"Data\Playlist.json";

		/// <summary>
		/// Kept in the application's isolated storage settings under the key
		/// "LastPlaylistModifier", so the value outlives this instance.
		/// </summary>
		protected LastPlaylistModifier LastPlaylistModifier
		{
			get
			{
				return IsolatedStorageSettings.ApplicationSettings.GetOrDefault<LastPlaylistModifier>("LastPlaylistModifier");
			}
			set
			{
				IsolatedStorageSettings.ApplicationSettings.Set("LastPlaylistModifier", value);
			}
		}

		protected abstract bool NeedToUpdatePlaylist { get; }
		protected abstract void UpdatePlaylist();
		protected abstract void OnAudioPlayerTimerTick(object sender, EventArgs e);
		protected abstract void CleanupTracklist();
		/// <summary>
		/// The track last handed to the player through PlayPause. Null makes the next PlayPause
		/// load a new track and keeps OnActive from starting the timer.
		/// </summary>
		protected IAudioTrack SelectedAudio;

		protected bool UpdatePlaylistFlag;
		protected readonly Mutex PlaylistMutex;

		protected readonly DispatcherTimer AudioPlayerTimer;

		protected AudioPlayerViewModel()
		{
			// Named mutex, not taken on creation because initiallyOwned is false.
			PlaylistMutex = new Mutex(false, PlaylistMutexName);

			// Only created here; OnActive and PlayPause start it.
			AudioPlayerTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
			BackgroundAudioPlayer.Instance.PlayStateChanged += OnPlayStateChanged;
		}

		/// <summary>
		/// True while the pointer is over the timeline slider, so only value changes made there
		/// seek the player.
		/// </summary>
		private bool _isPlaybackTimelineCaptured;

		private RelayCommand<RoutedPropertyChangedEventArgs<double>> _playbackTimelineValueChangedCommand;
		public RelayCommand<RoutedPropertyChangedEventArgs<double>> PlaybackTimelineValueChangedCommand
		{
			get
			{
				return _playbackTimelineValueChangedCommand ??
					   (_playbackTimelineValueChangedCommand =
						new RelayCommand<RoutedPropertyChangedEventArgs<double>>(OnPlaybackTimelineValueChanged));
			}
		}

		private RelayCommand _playbackTimelineMouseEnterCommand;
		public RelayCommand PlaybackTimelineMouseEnterCommand
		{
			get { return _playbackTimelineMouseEnterCommand ?? (_playbackTimelineMouseEnterCommand = new RelayCommand(OnPlaybackTimelineMouseEnter)); }
		}

		private RelayCommand _playbackTimelineMouseLeaveCommand;
		public RelayCommand PlaybackTimelineMouseLeaveCommand
		{
			get { return _playbackTimelineMouseLeaveCommand ?? (_playbackTimelineMouseLeaveCommand = new RelayCommand(OnPlaybackTimelineMouseLeave)); }
		}

		private void OnPlaybackTimelineMouseEnter()
		{
			_isPlaybackTimelineCaptured = true;
		}

		private void OnPlaybackTimelineMouseLeave()
		{
			_isPlaybackTimelineCaptured = false;
		}

		private void OnPlaybackTimelineValueChanged(RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				// The capture flag separates user drags from position updates. The seconds are
				// truncated before comparison, so 12.7 against a TrackPosition of 12 does not
				// seek.
				if (_isPlaybackTimelineCaptured && (uint)e.NewValue != SelectedAudio.TrackPosition)
				{
					Log.Trace(e.NewValue);
					BackgroundAudioPlayer.Instance.Position = TimeSpan.FromSeconds(e.NewValue);
				}
			}
			catch (InvalidOperationException)
			{
			}
		}

		public virtual void MediaQueueOwnerChanged()
		{
			// Runs on the UI thread. Clearing SelectedAudio makes the next PlayPause take the
			// new-track branch even when the player still holds the same URL.
			DispatcherHelper.UIDispatcher.BeginInvoke(() =>
			{
				if (AudioPlayerTimer.IsEnabled)
				{
					AudioPlayerTimer.Stop();
				}

				if (SelectedAudio != null)
				{
					SelectedAudio.ResetAudioTrack();
					SelectedAudio = null;
				}
			});
		}

		protected virtual void PlayPause(IAudioTrack audioTrack)
		{
			if (string.IsNullOrEmpty(audioTrack.Url))
			{
				return;
			}

			if (NeedToUpdatePlaylist)
			{
				UpdatePlaylist();
			}

			try
			{
				// Counts as the same track only when the player's source string equals the URL
				// exactly and this view model has selected a track.
				if (BackgroundAudioPlayer.Instance.Track != null &&
					BackgroundAudioPlayer.Instance.Track.Source.OriginalString == audioTrack.Url && SelectedAudio != null)
				{
					DispatcherHelper.UIDispatcher.BeginInvoke(() =>
					{
						// Flipped from the current flag rather than from the player's state;
						// OnPlayStateChanged later sets it from the real state.
						audioTrack.IsPlaying = !audioTrack.IsPlaying;
					});
					if (BackgroundAudioPlayer.Instance.PlayerState == PlayState.Playing)
					{
						BackgroundAudioPlayer.Instance.Pause();
					}
					else
					{
						BackgroundAudioPlayer.Instance.Play();
					}
				}
				else
				{
					DispatcherHelper.UIDispatcher.BeginInvoke(() =>
					{
						// Queued ahead of the new marks on the same dispatcher, so the cleanup
						// runs first and cannot clear them.
						CleanupTracklist();

						audioTrack.IsSelected = true;
						audioTrack.IsPlaying = true;
						audioTrack.IsBuffering = true;
					});

					// Set on the calling thread before Play, so a Playing event raised afterwards
					// finds the new track.
					SelectedAudio = audioTrack;

					BackgroundAudioPlayer.Instance.Track = new AudioTrack(new Uri(audioTrack.Url, UriKind.RelativeOrAbsolute),
																		  audioTrack.Title, audioTrack.Artist, null, null, "Buffering", EnabledPlayerControls.All);

					// https://wp7nl.codeplex.com/SourceControl/changeset/view/1f8f468f7c42#WP7.1/AudioPlaybackAgent/AudioPlayer.cs
					// When going to a new track always reset the volume to 1 (no attenuation)
					// If the user has set the volume to zero (mute) then the AudioPlayerAgent never runs again and
					// there is no way to get the volume back to above zero!
					if (BackgroundAudioPlayer.Instance.Volume < 1)
					{
						BackgroundAudioPlayer.Instance.Volume = 1;
					}

					BackgroundAudioPlayer.Instance.Play();

					if (!AudioPlayerTimer.IsEnabled)
					{
						DispatcherHelper.UIDispatcher.BeginInvoke(() =>
						{
							AudioPlayerTimer.Start();
						});
					}
				}
			}
			catch (InvalidOperationException)
			{
				// The player took nothing, so the marks set above are taken back.
				DispatcherHelper.UIDispatcher.BeginInvoke(audioTrack.ResetAudioTrack);
				SelectedAudio = null;
			}
		}

		protected virtual void OnPlayStateChanged(object sender, EventArgs e)
		{
			var backgroundAudioPlayer = (BackgroundAudioPlayer)sender;
			Log.Trace("AudioPlayerViewModel.OnPlayStateChanged(object, EventArgs)");
			Log.Debug("  PlayState => " + backgroundAudioPlayer.PlayerState);
			switch (backgroundAudioPlayer.PlayerState)
			{
				case PlayState.Playing:
					if (SelectedAudio != null)
					{
						// The track is taken now: a change of the queue's owner queued before this
						// clears the field.
						var selectedAudio = SelectedAudio;
						DispatcherHelper.UIDispatcher.BeginInvoke(() =>
						{
							selectedAudio.IsPlaying = true;
						});
					}
					break;

				case PlayState.Paused:
					if (SelectedAudio != null)
					{
						var selectedAudio = SelectedAudio;
						DispatcherHelper.UIDispatcher.BeginInvoke(() =>
						{
							selectedAudio.IsPlaying = false;
						});
					}
					break;

				case PlayState.Unknown:
					// A track still marked as buffering is left alone, so an Unknown state while a
					// new track loads does not clear its marks.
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

				case PlayState.Stopped:
					break;
			}
		}

		public override void OnActive()
		{
			Log.Trace("CALL AudioPlayerViewModel.OnActive()");

			// Without a selected track there is nothing for the timer to follow.
			if (SelectedAudio != null)
			{
				AudioPlayerTimer.Start();
			}
		}

		public override void OnDeactive()
		{
			Log.Trace("CALL AudioPlayerViewModel.OnDeactive()");

			if (AudioPlayerTimer.IsEnabled)
			{
				AudioPlayerTimer.Stop();
			}
		}
	}
}
