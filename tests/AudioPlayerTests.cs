using System;
using System.IO;
using System.IO.IsolatedStorage;
using MediaDownloader.AudioPlaybackAgent;
using Microsoft.Phone.BackgroundAudio;
using Newtonsoft.Json;
using Xunit;
using PlaylistTrack = MediaDownloader.Application.AudioTrack;

namespace MediaDownloader.Tests
{
    /// <summary>The audio agent driven through the background audio player, as the phone drives it.</summary>
    public class AudioPlayerTests : PhoneTest
    {
        private readonly BackgroundAudioPlayer _player = BackgroundAudioPlayer.Instance;

        public AudioPlayerTests()
        {
            BackgroundAudioPlayer.AgentType = typeof(AudioPlayer);
            _player.Close();
            RunUntil(() => _player.PlayerState == PlayState.Shutdown);
        }

        public override void Dispose()
        {
            BackgroundAudioPlayer.AgentType = null;
            _player.Close();
            RunUntil(() => _player.PlayerState == PlayState.Shutdown);
            base.Dispose();
        }

        [Fact]
        public void TheReadyTrackPlaysAndTheLastTrackGoesOnToTheFirstWhenItEnds()
        {
            WritePlaylist(Song("a", 60), Song("b", 1));

            _player.Track = Track("b");
            RunUntil(() => IsPlaying("b"));
            RunUntil(() => IsPlaying("a"));
        }

        [Fact]
        public void SkipsWrapAroundAndSeekPausePlayStopReachThePlayer()
        {
            WritePlaylist(Song("a", 60), Song("b", 60), Song("c", 60));
            _player.Track = Track("b");
            RunUntil(() => IsPlaying("b"));

            _player.SkipNext();
            RunUntil(() => IsPlaying("c"));
            _player.SkipNext();
            RunUntil(() => IsPlaying("a"));
            _player.SkipPrevious();
            RunUntil(() => IsPlaying("c"));

            _player.Position = TimeSpan.FromSeconds(30);
            RunUntil(() => _player.Position >= TimeSpan.FromSeconds(30));
            _player.Pause();
            RunUntil(() => _player.PlayerState == PlayState.Paused);
            Assert.True(_player.Position >= TimeSpan.FromSeconds(30));
            _player.Play();
            RunUntil(() => IsPlaying("c"));
            _player.Stop();
            RunUntil(() => _player.PlayerState == PlayState.Stopped);
            Assert.Equal(TimeSpan.Zero, _player.Position);
        }

        [Fact]
        public void ATrackNotInThePlaylistStaysOnSkipPrevious()
        {
            WritePlaylist(Song("a", 60), Song("b", 60));
            Song("other", 60);
            _player.Track = Track("other");
            RunUntil(() => IsPlaying("other"));

            _player.SkipPrevious();
            _player.Pause();
            RunUntil(() => _player.PlayerState == PlayState.Paused);
            Assert.Equal(Source("other"), _player.Track.Source.OriginalString);
        }

        [Fact]
        public void AnUnreachableTrackIsClearedAndAFatalErrorShutsThePlayerDown()
        {
            WritePlaylist(Song("a", 60));

            _player.Track = Track("missing");
            RunUntil(() => _player.Track == null && _player.PlayerState == PlayState.Stopped);

            _player.Track = new AudioTrack(new Uri("ftp://example.com/a.mp3"), "a", null, null, null);
            RunUntil(() => _player.PlayerState == PlayState.Shutdown);
        }

        private bool IsPlaying(string name)
        {
            AudioTrack track = _player.Track;
            return track != null && track.Source.OriginalString == Source(name) && _player.PlayerState == PlayState.Playing;
        }

        private static string Source(string name)
        {
            return @"Music\" + name + ".mp3";
        }

        private static AudioTrack Track(string name)
        {
            return new AudioTrack(new Uri(Source(name), UriKind.Relative), name, null, null, null);
        }

        /// <summary>A song file of the given length at the 128 kbit/s the player reckons with.</summary>
        private static PlaylistTrack Song(string name, int seconds)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                storage.CreateDirectory("Music");
                using (var stream = storage.CreateFile(Source(name)))
                {
                    stream.SetLength(seconds * 16000L);
                }
            }
            return new PlaylistTrack { Url = Source(name), Title = name, Artist = "Artist" };
        }

        /// <summary>Writes Data\Playlist.json as the view models do.</summary>
        private static void WritePlaylist(params PlaylistTrack[] tracks)
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                storage.CreateDirectory("Data");
                using (var stream = storage.OpenFile(@"Data\Playlist.json", FileMode.CreateNew))
                using (var writer = new JsonTextWriter(new StreamWriter(stream)))
                {
                    writer.WriteStartArray();
                    foreach (PlaylistTrack track in tracks)
                    {
                        track.WriteJson(writer);
                    }
                    writer.WriteEndArray();
                }
            }
        }
    }
}
