using System;
using System.Collections.Generic;
using System.Windows;
using MediaDownloader.Notifications;
using Services;
using Xunit;

namespace MediaDownloader.Tests
{
    public class NotificationsTests : PhoneTest, IClassFixture<ServicesFixture>
    {
        public NotificationsTests(ServicesFixture services)
        {
        }

        private static List<Notification> Load(NotificationsProvider provider, DateTime since, string culture, out bool onUIThread)
        {
            List<Notification> received = null;
            var raised = false;
            var onUI = false;
            provider.NotificationsReceived += notifications =>
                {
                    received = notifications;
                    onUI = Deployment.Current.Dispatcher.CheckAccess();
                    raised = true;
                };
            provider.LoadNotifications(since, culture);
            RunUntil(() => raised && !provider.IsLoading);
            onUIThread = onUI;
            return received;
        }

        [Fact]
        public void LoadNotifications_RaisesNewerNewsOfTheCultureOnTheUIThread()
        {
            var since = DateTime.Now.AddMonths(-1);
            var provider = new NotificationsProvider();
            bool onUIThread;

            var english = Load(provider, since, "en", out onUIThread);
            var russian = Load(provider, since, "ru", out onUIThread);

            Assert.True(onUIThread);
            Assert.True(provider.AlreadyLoaded);
            Assert.NotEmpty(english);
            Assert.Equal(english.Count, russian.Count);
            Assert.NotEqual(english[0].Title, russian[0].Title);
            Assert.All(english, n =>
                {
                    Assert.True(n.IsNew);
                    Assert.True(n.CreationDate > since);
                });
            Assert.True(Load(provider, DateTime.MinValue, "en", out onUIThread).Count > english.Count);
        }

        [Theory]
        [InlineData("")]
        [InlineData("<ArrayOfNotification><Notification><Title>")]
        public void LoadNotifications_EmptyOrMalformedAnswer_RaisesNullAndKeepsAlreadyLoaded(string answer)
        {
            foreach (var alreadyLoaded in new[] { false, true })
            {
                var provider = new NotificationsProvider { AlreadyLoaded = alreadyLoaded };
                List<Notification> received = null;
                bool onUIThread;

                ServicesFixture.WhileReplaced("notifications.example", server => request => ServiceResponse.Xml(answer),
                                              () => received = Load(provider, DateTime.MinValue, "en", out onUIThread));

                Assert.Null(received);
                Assert.Equal(alreadyLoaded, provider.AlreadyLoaded);
                Assert.False(provider.IsLoading);
            }
        }
    }
}
