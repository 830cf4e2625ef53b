/*
 * Tests the media player page and several UI controls on a phone test host. Player tests write a
 * minimal MP4 into isolated storage, navigate a frame to the page with the file path as a query
 * parameter, and then tap buttons, drag sliders and read named elements to check playback,
 * seeking, volume persistence and the error path. Control tests cover the message box, template
 * selection, the long list wrapper, XML round-tripping of the dictionary and size formatting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using MediaDownloader.Application;
using MediaDownloader.Localization;
using MediaDownloader.Search;
using MediaDownloader.UI.Controls;
using MediaDownloader.UI.Controls.Converters;
using Microsoft.Phone.Controls;
using WindowsPhone;
using Xunit;

namespace MediaDownloader.Tests
{
    public class PlayerPageTests : PhoneTest
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with a fresh
        /// frame and an empty back stack.
        /// </summary>
        private readonly PhoneApplicationFrame _frame = new PhoneApplicationFrame();

        /// <summary>Writes an MP4 whose movie header gives the length, and opens the player on it.</summary>
        private MediaDownloaderPlayerPage Open(string path, int seconds)
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new BinaryWriter(storage.CreateFile(path)))
            {
                // The final word is seconds * 1000, so 3723 seconds is written as 3723000, which
                // the page is expected to show as 01:02:03.
                foreach (uint word in new uint[] { 36, 0x6D6F6F76, 28, 0x6D766864, 0, 0, 0, 1000, (uint)seconds * 1000 })
                {
                    // Each word's bytes are reversed so it is written most significant byte first
                    // on a little-endian machine.
                    writer.Write(BitConverter.GetBytes(word).Reverse().ToArray());
                }
            }
            return Navigate(path);
        }

        private MediaDownloaderPlayerPage Navigate(string path)
        {
            // Navigation completes later, so the old content is kept and the wait lasts until the
            // frame shows a new page.
            object before = _frame.Content;
            _frame.Navigate(new Uri("/MediaDownloader.UI;component/MediaDownloaderPlayerPage.xaml?path=" + Uri.EscapeDataString(path), UriKind.Relative));
            RunUntil(() => _frame.Content != before);
            return (MediaDownloaderPlayerPage)_frame.Content;
        }

        private static T Named<T>(FrameworkElement page, string name)
        {
            return (T)page.FindName(name);
        }

        [Fact]
        public void PlaysTheFileShowingLengthAndPositionAndPausesOnPlayPause()
        {
            MediaDownloaderPlayerPage page = Open("video.mp4", 3723);
            var media = Named<MediaElement>(page, "mediaPlayback");

            var position = Named<TextBlock>(page, "playbackDurationSincePlaying");
            // The position must have moved past 00:00 but stay under ten seconds, which shows
            // playback started from the beginning.
            RunUntil(() => position.Text != null && position.Text.StartsWith("00:0") && position.Text != "00:00");
            Assert.Equal("01:02:03", Named<TextBlock>(page, "playbackDuration").Text);
            // The timeline maximum is in ticks, not seconds.
            Assert.Equal(TimeSpan.FromSeconds(3723).Ticks, Named<Slider>(page, "playbackTimelineSlider").Maximum);

            Named<Button>(page, "playPauseButton").RaiseTap();
            Assert.Equal(MediaElementState.Paused, media.CurrentState);
            Assert.EndsWith("play.rest.png", ((BitmapImage)Named<Image>(page, "playPauseButonIcon").Source).UriSource.OriginalString);
            // Pausing also collapses the control area to zero height.
            Assert.Equal(0, Named<StackPanel>(page, "playbackControlArea").Height);

            Named<Button>(page, "playPauseButton").RaiseTap();
            Assert.Equal(MediaElementState.Playing, media.CurrentState);
            Assert.EndsWith("pause.rest.png", ((BitmapImage)Named<Image>(page, "playPauseButonIcon").Source).UriSource.OriginalString);
        }

        [Fact]
        public void TapTogglesControlsAndHeldTimelineSeeks()
        {
            MediaDownloaderPlayerPage page = Open("video.mp4", 600);
            var area = Named<StackPanel>(page, "playbackControlArea");
            var timeline = Named<Slider>(page, "playbackTimelineSlider");

            Named<MediaElement>(page, "mediaPlayback").RaiseTap();
            // A NaN height means automatic sizing, so the tap has made the control area visible.
            RunUntil(() => double.IsNaN(area.Height));
            Named<Grid>(page, "LayoutRoot").RaiseTap();
            Assert.Equal(0, area.Height);

            // The value is changed between press and release, so the seek happens on release and
            // not on every slider move.
            timeline.RaiseMouse(true);
            timeline.Value = TimeSpan.FromMinutes(7).Ticks;
            timeline.RaiseMouse(false);
            Assert.Equal(7, (int)Named<MediaElement>(page, "mediaPlayback").Position.TotalMinutes);
            Assert.Equal("07:00", Named<TextBlock>(page, "playbackDurationSincePlaying").Text);
        }

        [Fact]
        public void VolumeAndMuteAreStoredAndRestoredByTheNextPage()
        {
            MediaDownloaderPlayerPage page = Open("video.mp4", 60);
            Named<Slider>(page, "playbackVolumeSlider").Value = 0.457;
            Named<Button>(page, "playbackVolumeButton").RaiseDoubleTap();
            Assert.Equal(0.457, Named<MediaElement>(page, "mediaPlayback").Volume);
            // 0.457 shows as 45%, so the percentage is cut off rather than rounded.
            Assert.Equal("45%", Named<TextBlock>(page, "playbackPercentedVolumeLevel").Text);
            Assert.True(Named<MediaElement>(page, "mediaPlayback").IsMuted);

            // The second page is opened without rewriting the file, so volume and mute can only
            // come from the stored settings.
            MediaDownloaderPlayerPage next = Navigate("video.mp4");
            Assert.True(Named<MediaElement>(next, "mediaPlayback").IsMuted);
            Assert.Equal(0.457, Named<MediaElement>(next, "mediaPlayback").Volume);
            Assert.Equal(0.457, Named<Slider>(next, "playbackVolumeSlider").Value);
            Assert.Equal("45%", Named<TextBlock>(next, "playbackPercentedVolumeLevel").Text);
            Assert.EndsWith("sound.muted.png", ((BitmapImage)Named<Image>(next, "playbackSoundIcon").Source).UriSource.OriginalString);

            Named<Button>(next, "playbackVolumeButton").RaiseDoubleTap();
            // Unmuting must also update the stored setting, not just the player.
            Assert.False(IsolatedStorageSettings.ApplicationSettings.Get<bool>("MediaPlayerIsSoundMuted"));
        }

        [Fact]
        public void FileThatCannotBeOpenedShowsOoopsAndGoesBack()
        {
            MediaDownloaderPlayerPage first = Open("video.mp4", 60);

            // The missing file makes the page fail to open, so it shows the error message and
            // navigates back.
            _frame.Navigate(new Uri("/MediaDownloader.UI;component/MediaDownloaderPlayerPage.xaml?path=missing.mp4", UriKind.Relative));
            RunUntil(() => Host.Shown.Contains("navigate: back") && Host.Shown.Any(line => line.StartsWith("message: " + Strings.Ooops)));
            Assert.Same(first, _frame.Content);
            // After going back the first page is current again and the back stack is empty.
            Assert.False(_frame.CanGoBack);
        }
    }

    public class UIControlsTests : PhoneTest
    {
        [Fact]
        public void XNAMessageBoxAsksTheHostWithTextCutAndOnlyTheFirstButtonIsOK()
        {
            var results = new List<MessageBoxResult>();
            Host.Answers.Enqueue("Yes");
            Host.Answers.Enqueue("No");
            // The 300-character text must reach the host cut to 255 characters, with the button
            // labels listed after it.
            XNAMessageBox.ShowAsync("Title", new string('a', 300), new[] { "Yes", "No" }, 0, XNAMessageBoxIcon.Question, (result, state) => results.Add(result), null);
            RunUntil(() => results.Count == 1);
            XNAMessageBox.ShowAsync("Title", "Text", new[] { "Yes", "No" }, 1, XNAMessageBoxIcon.Adult, (result, state) => results.Add(result), null);
            RunUntil(() => results.Count == 2);

            // The answer "Yes" is the first button and gives OK; "No" gives Cancel, whichever
            // default button is passed.
            Assert.Equal(new[] { MessageBoxResult.OK, MessageBoxResult.Cancel }, results);
            Assert.Equal("message: Title: " + new string('a', 255) + " [Yes | No]", Host.Shown[0]);
        }

        [Fact]
        public void SearchTemplateSelectorPicksTemplateByResultType()
        {
            var video = new DataTemplate();
            var audio = new DataTemplate();
            var selector = new SearchTemplateSelector { Video = video, Audio = audio };

            selector.Content = new VideoSearchResult();
            Assert.Same(video, selector.ContentTemplate);
            selector.Content = new AudioSearchResult();
            Assert.Same(audio, selector.ContentTemplate);
        }

        [Fact]
        public void LongListSelectorKeepsSelectedItemAndIsFlatListInStep()
        {
            var list = new MediaDownloaderLongListSelector();
            // The same object is viewed through its base type so that both views of SelectedItem
            // and IsFlatList can be compared.
            LongListSelector toolkit = list;

            list.SelectedItem = "a";
            list.IsFlatList = true;
            Assert.Equal("a", toolkit.SelectedItem);
            Assert.True(toolkit.IsFlatList);

            // A change made through the base type must show through the derived property as well.
            toolkit.SelectedItem = "b";
            Assert.Equal("b", list.SelectedItem);
        }

        [Fact]
        public void SerializableDictionarySurvivesXmlRoundTripEmptyToo()
        {
            // Two entries and then zero entries are round-tripped, so the empty dictionary is
            // covered too.
            foreach (int count in new[] { 2, 0 })
            {
                var dictionary = new SerializableDictionary<Guid, string>();
                for (int i = 0; i < count; i++)
                {
                    dictionary.Add(Guid.NewGuid(), "value " + i);
                }
                var serializer = new XmlSerializer(typeof(SerializableDictionary<Guid, string>));
                var writer = new StringWriter();
                serializer.Serialize(writer, dictionary);

                var read = (SerializableDictionary<Guid, string>)serializer.Deserialize(new StringReader(writer.ToString()));

                // Both sides are ordered by key so that a different enumeration order after
                // reading cannot fail the comparison.
                Assert.Equal(dictionary.OrderBy(p => p.Key), read.OrderBy(p => p.Key));
            }
        }

        [Fact]
        public void ConvertNoFloatStopsAtItsLargestUnit()
        {
            // 2L << 40 is 2 × 1024⁴ bytes, 2048 GB, which stays in GB because GB is the largest
            // unit.
            Assert.Equal("2048 GB", LongToSizeConverter.ConvertNoFloat(2L << 40, false));
        }
    }
}
