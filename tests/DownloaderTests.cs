using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using MediaDownloader.Downloader;
using MediaDownloader.Downloader.Model;
using MediaDownloader.Downloader.Providers;
using MediaDownloader.Downloader.Types;
using Microsoft.Phone.BackgroundTransfer;
using Newtonsoft.Json;
using Xunit;

namespace MediaDownloader.Tests
{
    public class DownloaderTests : PhoneTest, IClassFixture<ServicesFixture>
    {
        private const string VideoUrl = "http://www.youtube.com/watch?v=dQw4w9WgXcQ";
        private const string SongUrl = "http://203.0.113.10/mp3/1.mp3";

        private static MediaInfo ReceiveMediaInfo(DownloadProvider provider, string url)
        {
            MediaInfo mediaInfo = null;
            provider.ReceiveMediaInfo(url, info => mediaInfo = info);
            Assert.True(SpinWait.SpinUntil(() => mediaInfo != null, 10000), "timed out");
            return mediaInfo;
        }

        private static ActiveDownload Download(string url, DownloadProvider provider, MediaInfo mediaInfo = null)
        {
            var download = DownloadManager.AddDownload(url, provider, mediaInfo);
            Assert.Equal(DownloadState.Queued, download.State);
            download.Start();
            RunUntil(() => download.State == DownloadState.Completed || download.State == DownloadState.Failed);
            return download;
        }

        private static byte[] Fetch(string url)
        {
            using (var client = new HttpClient())
            {
                return client.GetByteArrayAsync(url).Result;
            }
        }

        private static byte[] Stored(string path)
        {
            return File.ReadAllBytes(IsolatedStorageFile.GetFullPath(path));
        }

        private static AudioInfo Song(string url)
        {
            return new AudioInfo { Artist = "The Game", Title = "Put You On The Game", SourceUrl = url, Links = new[] { new AudioLink(url, AudioStreamType.Compressed) } };
        }

        [Theory]
        [InlineData("https://www.youtube.com/watch?v=dQw4w9WgXcQ&feature=youtube_gdata_player")]
        [InlineData("http://m.youtube.com/watch?v=dQw4w9WgXcQ")]
        [InlineData("http://youtu.be/dQw4w9WgXcQ")]
        public void YouTubeLinkGivesVideoLinks(string url)
        {
            string realUrl;
            var provider = DownloadManager.GetProviderForUrl(url, out realUrl);
            Assert.IsType<YouTubeDownloadProvider>(provider);
            Assert.Matches(provider.UrlPattern, realUrl);
            Assert.Contains("v=dQw4w9WgXcQ", realUrl);

            var mediaInfo = ReceiveMediaInfo(provider, realUrl);
            Assert.Null(mediaInfo.Exception);
            Assert.Equal("Video dQw4w9WgXcQ", mediaInfo.Title);
            // What the search page plays: quality 1000 on Wi-Fi, else the last of at most 100.
            var playable = mediaInfo.Links.Cast<VideoLink>().Where(link => link.StreamType == VideoStreamType.Video && !link.IsDash).ToList();
            Assert.Equal("hd720", playable.Single(link => link.VideoStreamQuality == 1000).MediaQuality);
            Assert.Equal("3gp", playable.Last(link => link.VideoStreamQuality <= 100).MediaFormat);
            Assert.Contains(mediaInfo.Links.Cast<VideoLink>(), link => link.IsDash && link.StreamType == VideoStreamType.Video);
        }

        [Fact]
        public void UnknownLinkHasNoProvider()
        {
            string realUrl;
            var e = Assert.Throws<MediaDownloaderException>(() => DownloadManager.GetProviderForUrl("http://example.com/watch?v=dQw4w9WgXcQ", out realUrl));
            Assert.Equal("No provider for given url", e.Message);
        }

        [Fact]
        public void FailedLookUpFailsTheDownload()
        {
            var provider = new YouTubeDownloadProvider();
            Assert.Equal("Invalid video id", ReceiveMediaInfo(provider, "http://www.youtube.com/watch?v=gone").Exception.Message);

            var download = Download("http://www.youtube.com/watch?v=gone", provider);
            Assert.Equal(DownloadState.Failed, download.State);
            Assert.Equal("Invalid video id", download.Error.Message);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void YouTubeVideoDownloadStoresTheStream(bool inBackground)
        {
            IsolatedStorageSettings.ApplicationSettings["DownloadInBackground"] = inBackground;
            IsolatedStorageSettings.ApplicationSettings["PreferHD"] = inBackground;

            var download = Download(VideoUrl, new YouTubeDownloadProvider());

            Assert.Equal(DownloadState.Completed, download.State);
            Assert.Equal(inBackground, download.MediaDownloadTask.InBackground);
            Assert.Equal(inBackground ? "hd720" : "medium", download.Link.MediaQuality);
            Assert.Equal("Downloads/Video dQw4w9WgXcQ.mp4", download.IsolatedStorageFileLocation);
            var bytes = Fetch(download.Link.Url);
            Assert.Equal(bytes, Stored(download.IsolatedStorageFileLocation));
            Assert.Equal(bytes.Length, download.BytesDownloadTotal);
            Assert.True(download.IsVideo);
            Assert.Empty(BackgroundTransferService.Requests);
        }

        [Fact]
        public void YouTubeAudioDownloadStoresTheSoundStream()
        {
            var download = Download(VideoUrl, new YouTubeAudioDownloadProvider());

            Assert.Equal(DownloadState.Completed, download.State);
            Assert.True(download.IsAudio);
            Assert.Equal("Downloads/Video dQw4w9WgXcQ.m4a", download.IsolatedStorageFileLocation);
            Assert.Contains("itag=140", download.Link.Url);
            Assert.Equal(Fetch(download.Link.Url), Stored(download.IsolatedStorageFileLocation));
        }

        [Theory]
        [InlineData(SongUrl)]
        [InlineData("http://cs3.vk.me/u1234/audios/a1B2c3D4e5F6.mp3")]
        public void FoundSongDownloadsUnderArtistAndTitle(string url)
        {
            string realUrl;
            var provider = DownloadManager.GetProviderForUrl(url, out realUrl);
            var song = Song(url);

            var download = Download(realUrl, provider, song);

            Assert.Equal(DownloadState.Completed, download.State);
            Assert.Same(song, download.MediaInfo);
            Assert.Equal("Downloads/The Game - Put You On The Game.mp3", download.IsolatedStorageFileLocation);
            Assert.Equal(Fetch(url), Stored(download.IsolatedStorageFileLocation));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RefusedTransferFailsAndLeavesNoFile(bool inBackground)
        {
            IsolatedStorageSettings.ApplicationSettings["DownloadInBackground"] = inBackground;

            var download = Download(SongUrl, new DirectAudioDownloadProvider(), Song("http://www.youtube.com/videoplayback?id=dQw4w9WgXcQ&itag=999"));

            Assert.Equal(DownloadState.Failed, download.State);
            Assert.False(File.Exists(IsolatedStorageFile.GetFullPath(download.IsolatedStorageFileLocation)));
            Assert.Empty(Directory.GetFiles(IsolatedStorageFile.GetFullPath("/shared/transfers")));
        }

        [Fact]
        public void MediaInfoWithoutLinksIsDeclined()
        {
            Assert.Null(DownloadManager.AddDownload(SongUrl, new DirectAudioDownloadProvider(), new AudioInfo { Title = "Song", Links = new MediaLink[0] }));
        }

        [Fact]
        public void FinishedDownloadSurvivesJson()
        {
            var download = Download(SongUrl, new DirectAudioDownloadProvider(), Song(SongUrl));
            var finished = new FinishedDownload(download);

            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("FinishedDownload");
                finished.WriteJson(writer);
                writer.WriteEndObject();
            }

            // Positioned as FinishedDownloadViewModel.ReadJson does: on the "$type" value.
            var reader = new JsonTextReader(new StringReader(text.ToString()));
            reader.Read();
            reader.Read();
            reader.Read();
            reader.Read();
            var read = (FinishedDownload)Activator.CreateInstance(Assembly.Load("MediaDownloader.Downloader").GetType(reader.ReadAsString()));
            read.ReadJson(reader);

            var audioInfo = Assert.IsType<AudioInfo>(read.MediaInfo);
            Assert.Equal("The Game", audioInfo.Artist);
            Assert.Equal("Put You On The Game", audioInfo.Title);
            Assert.Equal(SongUrl, Assert.IsType<AudioLink>(Assert.Single(audioInfo.Links)).Url);
            Assert.Equal("mp3", read.Link.MediaFormat);
            Assert.True(read.IsAudio);
            Assert.Equal(typeof(DirectAudioDownloadProvider), read.ProviderType);
            Assert.Equal(finished.BytesDownloadTotal, read.BytesDownloadTotal);
            Assert.Equal(finished.IsolatedStorageFileLocation, read.IsolatedStorageFileLocation);
            // It stops at its own end, so the view model reads on from its own object.
            Assert.True(reader.Read() && reader.TokenType == JsonToken.EndObject && reader.Depth == 0);
        }

        [Fact]
        public void UnfinishedDownloadReadBackStartsOver()
        {
            var download = DownloadManager.AddDownload(VideoUrl, new YouTubeDownloadProvider(), null);
            download.Start();
            RunUntil(() => download.State == DownloadState.Downloading);
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
            {
                download.WriteJson(writer);
            }
            RunUntil(() => download.State == DownloadState.Completed);
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(download.IsolatedStorageFileLocation);

            var read = new ActiveDownload();
            read.ReadJson(new JsonTextReader(new StringReader(text.ToString())));
            Assert.Equal(download.Id, read.Id);
            Assert.Equal(DownloadState.Downloading, read.State);
            read.Resume();
            RunUntil(() => read.State == DownloadState.Completed);
            Assert.Equal(Fetch(read.Link.Url), Stored(read.IsolatedStorageFileLocation));
        }
    }
}
