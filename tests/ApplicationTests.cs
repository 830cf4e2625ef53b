using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using MediaDownloader.Application;
using Newtonsoft.Json;
using Xunit;

namespace MediaDownloader.Tests
{
    public class ApplicationTests : PhoneTest
    {
        [Fact]
        public void AudioTracksWrittenAsThePlaylistAreReadBackAsTheAgentReadsThem()
        {
            var writer = new StringWriter();
            using (var json = new JsonTextWriter(writer))
            {
                json.WriteStartArray();
                new AudioTrack { Url = "http://203.0.113.10/mp3/1.mp3", Title = "Wind Of Change", Artist = "Scorpions" }.WriteJson(json);
                new AudioTrack { Url = @"Downloads\2.mp3", Title = "Just Be" }.WriteJson(json);
                json.WriteEndArray();
            }

            var tracks = new List<AudioTrack>();
            using (var reader = new JsonTextReader(new StringReader(writer.ToString())))
            {
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        var track = new AudioTrack();
                        track.ReadJson(reader);
                        tracks.Add(track);
                    }
                }
            }

            Assert.Equal(2, tracks.Count);
            Assert.Equal("http://203.0.113.10/mp3/1.mp3", tracks[0].Url);
            Assert.Equal("Wind Of Change", tracks[0].Title);
            Assert.Equal("Scorpions", tracks[0].Artist);
            Assert.Equal(@"Downloads\2.mp3", tracks[1].Url);
            Assert.Null(tracks[1].Artist);
        }

        [Fact]
        public void JustAfterReadsTheVKTokenAndErrors()
        {
            const string url = "http://oauth.vk.com/blank.html#access_token=a1b2&expires_in=86400&user_id=42";
            const string error = "<error><error_code>6</error_code><error_msg>Too many requests per second</error_msg></error>";

            Assert.Equal("a1b2", url.JustAfter("access_token=", "&"));
            Assert.Equal("86400", url.JustAfter("expires_in=", "&"));
            Assert.Equal("42", url.JustAfter("user_id="));
            Assert.Equal("42", url.JustAfter("user_id=", "&"));
            Assert.Equal("6", error.JustAfter("<error_code>", "</error_code>"));
            Assert.Equal("Too many requests per second", error.JustAfter("<error_msg>", "</error_msg>"));
        }

        [Fact]
        public void APageAddressSurvivesBase64()
        {
            const string address = "https://oauth.vk.com/authorize?client_id=1&scope=audio&redirect_uri=http://oauth.vk.com/blank.html&display=touch";

            Assert.Equal(address, address.ToBase64().FromBase64());
        }

        [Fact]
        public void SettingsSetAreSavedAndMissingOnesGiveTheDefault()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            Assert.False(settings.GetOrDefault<bool>("PreferHD"));
            Assert.Equal(TimeSpan.FromDays(3), settings.GetOrDefault("TrialTimeLeft", TimeSpan.FromDays(3)));

            settings.Set("PreferHD", true);
            settings.Set("SelectedCultureCode", "ru");
            settings.Set("TrialTimeLeft", TimeSpan.FromHours(5));

            // Another store and back: the settings are read again from the file.
            string root = IsolatedStorageFile.Root;
            IsolatedStorageFile.Root = root + "-other";
            Assert.False(IsolatedStorageSettings.ApplicationSettings.Contains("PreferHD"));
            IsolatedStorageFile.Root = root;
            settings = IsolatedStorageSettings.ApplicationSettings;
            Assert.True(settings.GetOrDefault<bool>("PreferHD"));
            Assert.Equal("ru", settings.Get<string>("SelectedCultureCode"));
            Assert.Equal(TimeSpan.FromHours(5), settings.GetOrDefault("TrialTimeLeft", TimeSpan.FromDays(3)));
        }
    }
}
