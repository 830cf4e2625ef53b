/*
 * Checks that NotificationsProvider, fed an empty or cut-off XML answer, raises
 * NotificationsReceived with null and does not mark itself loaded.
 */
using System;
using System.Collections.Generic;
using MediaDownloader.Notifications;
using Services;
using Xunit;

namespace MediaDownloader.Tests
{
    public class NotificationsTests : PhoneTest, IClassFixture<ServicesFixture>
    {
        /// <summary>
        /// The fixture parameter is taken only so xUnit shares one services instance across the
        /// class; it is not used.
        /// </summary>
        public NotificationsTests(ServicesFixture services)
        {
        }

        [Theory]
        [InlineData("")]
        [InlineData("<ArrayOfNotification><Notification><Title>")]
        public void LoadNotifications_EmptyOrMalformedAnswer_RaisesNullAndKeepsAlreadyLoaded(string answer)
        {
            var provider = new NotificationsProvider();
            List<Notification> received = null;
            var raised = false;
            provider.NotificationsReceived += notifications =>
                {
                    received = notifications;
                    raised = true;
                };

            ServicesFixture.WhileReplaced("notifications.example", server => request => ServiceResponse.Xml(answer), () =>
                {
                    provider.LoadNotifications(DateTime.MinValue, "en");
                    // Waits for both the event and IsLoading going false, so AlreadyLoaded is read
                    // after loading ends.
                    RunUntil(() => raised && !provider.IsLoading);
                });

            Assert.Null(received);
            Assert.False(provider.AlreadyLoaded);
        }
    }
}
