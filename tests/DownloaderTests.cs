/*
 * Runs the download manager and its providers end to end against services from the shared
 * ServicesFixture, checking states, errors, stored paths and stored bytes. ReceiveMediaInfo turns
 * a provider's callback into a blocking call. Download adds a download, starts it and waits for a
 * final state. Stored bytes are compared with a direct HTTP fetch of the same link. Settings such
 * as PreferHD and DownloadInBackground are set before the download starts.
 */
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
            // The callback may arrive on another thread; SpinUntil polls for up to 10000 ms and
            // fails the test on timeout.
            Assert.True(SpinWait.SpinUntil(() => mediaInfo != null, 10000), "timed out");
            return mediaInfo;
        }

        private static ActiveDownload Download(string url, DownloadProvider provider, MediaInfo mediaInfo = null)
        {
            var download = DownloadManager.AddDownload(url, provider, mediaInfo);
            // A new download starts Queued; after Start, either Completed or Failed ends the wait.
            Assert.Equal(DownloadState.Queued, download.State);
            download.Start();
            RunUntil(() => download.State == DownloadState.Completed || download.State == DownloadState.Failed);
            return download;
        }

        private static byte[] Fetch(string url)
        {
            using (var client = new HttpClient())
            {
                // Fetched directly, outside the app, so the stored file can be compared byte for
                // byte.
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

        [Fact]
        public void FailedLookUpFailsTheDownload()
        {
            var provider = new YouTubeDownloadProvider();
            // The look-up error reaches the caller in MediaInfo.Exception.
            Assert.Equal("Invalid video id", ReceiveMediaInfo(provider, "http://www.youtube.com/watch?v=gone").Exception.Message);

            var download = Download("http://www.youtube.com/watch?v=gone", provider);
            Assert.Equal(DownloadState.Failed, download.State);
            // The same message becomes the download's Error when the download is tried.
            Assert.Equal("Invalid video id", download.Error.Message);
        }

        [Fact]
        public void PreferHDDownloadsTheHDStream()
        {
            IsolatedStorageSettings.ApplicationSettings["PreferHD"] = true;

            var download = Download(VideoUrl, new YouTubeDownloadProvider());

            // With PreferHD set, the chosen link has quality hd720.
            Assert.Equal("hd720", download.Link.MediaQuality);
            Assert.Equal(Fetch(download.Link.Url), Stored(download.IsolatedStorageFileLocation));
        }

        [Fact]
        public void FoundSongDownloadsUnderArtistAndTitle()
        {
            string realUrl;
            var provider = DownloadManager.GetProviderForUrl(SongUrl, out realUrl);
            var song = Song(SongUrl);

            var download = Download(realUrl, provider, song);

            Assert.Equal(DownloadState.Completed, download.State);
            // The given MediaInfo is kept as the same instance, and its artist and title name the
            // file under Downloads.
            Assert.Same(song, download.MediaInfo);
            Assert.Equal("Downloads/The Game - Put You On The Game.mp3", download.IsolatedStorageFileLocation);
            Assert.Equal(Fetch(SongUrl), Stored(download.IsolatedStorageFileLocation));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RefusedTransferFailsAndLeavesNoFile(bool inBackground)
        {
            // The theory runs this once in the foreground and once as a background transfer.
            IsolatedStorageSettings.ApplicationSettings["DownloadInBackground"] = inBackground;

            var download = Download(SongUrl, new DirectAudioDownloadProvider(), Song("http://www.youtube.com/videoplayback?id=dQw4w9WgXcQ&itag=999"));

            Assert.Equal(DownloadState.Failed, download.State);
            Assert.False(File.Exists(IsolatedStorageFile.GetFullPath(download.IsolatedStorageFileLocation)));
            // Nothing may remain in the background transfer folder either.
            Assert.Empty(Directory.GetFiles(IsolatedStorageFile.GetFullPath("/shared/transfers")));
        }

        [Fact]
        public void MediaInfoWithoutLinksIsDeclined()
        {
            // Media info with an empty Links array makes AddDownload return null instead of a
            // download.
            Assert.Null(DownloadManager.AddDownload(SongUrl, new DirectAudioDownloadProvider(), new AudioInfo { Title = "Song", Links = new MediaLink[0] }));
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
                // Written while still Downloading, so the JSON records that state.
                download.WriteJson(writer);
            }
            RunUntil(() => download.State == DownloadState.Completed);
            // Deleting the finished file means the read-back download must fetch everything again.
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(download.IsolatedStorageFileLocation);

            var read = new ActiveDownload();
            read.ReadJson(new JsonTextReader(new StringReader(text.ToString())));
            Assert.Equal(download.Id, read.Id);
            Assert.Equal(DownloadState.Downloading, read.State);
            // Resuming the read-back download fetches the whole file anew, and its bytes must
            // equal a direct fetch.
            read.Resume();
            RunUntil(() => read.State == DownloadState.Completed);
            Assert.Equal(Fetch(read.Link.Url), Stored(read.IsolatedStorageFileLocation));
        }
    }
}
