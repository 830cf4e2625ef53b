/*
 * Fetches notifications created after a given time over HTTP, as XML for a requested culture, and
 * hands them to subscribers on the UI dispatcher. The singleton instance carries the IsLoading and
 * AlreadyLoaded flags. IsLoading is set before the request and cleared at the end of the response
 * callback. Handlers get a list with every item flagged new, or null when the response is empty or
 * cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Threading;
using MediaDownloader.Http;

namespace MediaDownloader.Notifications
{
    public class NotificationsProvider
    {
        public delegate void NotificationsReceivedEventHandler(List<Notification> notifications);

        /// <summary>
        /// The first placeholder takes the DateTime tick count and the second takes the culture
        /// string, so the ticks let the server return only later notifications.
        /// </summary>
        private const string GetNotificationsUrlPattern = "http://notifications.example/notifications/get?ticks={0}&culture={1}";

        public event NotificationsReceivedEventHandler NotificationsReceived;

        public bool IsLoading { get; set; }
        public bool AlreadyLoaded { get; set; }

        private static NotificationsProvider _instance;

        public static NotificationsProvider Instance
        {
            // Created on first access and reused afterwards, so the flags and the subscribers are
            // shared by every caller.
            get { return _instance ?? (_instance = new NotificationsProvider()); }
        }

        public void LoadNotifications(DateTime lastNotificationCreated, string culture)
        {
            IsLoading = true;

            var httpUtil = new HttpUtil();

            // Only the ticks of lastNotificationCreated are sent, so a time of zero ticks puts 0
            // in the first slot.
            httpUtil.GetData(string.Format(GetNotificationsUrlPattern, lastNotificationCreated.Ticks, culture), xmlNotifications =>
                                    {
                                        if (string.IsNullOrEmpty(xmlNotifications))
                                        {
                                            OnNotificationsReceived(null);
                                            IsLoading = false;
                                            return;
                                        }

                                        try
                                        {
                                            var serializer = new XmlSerializer(typeof(List<Notification>));
                                            var notifications = (List<Notification>)serializer.Deserialize(new StringReader(xmlNotifications));

                                            foreach (var notification in notifications)
                                            {
                                                // Overwrites any IsNew value read from the XML, so
                                                // subscribers always see fetched items as new.
                                                notification.IsNew = true;
                                            }

                                            OnNotificationsReceived(notifications);

                                            // Set only after a successful parse; an empty or
                                            // failed response leaves it at its previous value.
                                            AlreadyLoaded = true;
                                        }
                                        catch (Exception)
                                        {
                                            // Any exception from deserializing or the cast reaches
                                            // subscribers as null, the same as an empty response,
                                            // and IsLoading is still cleared below.
                                            OnNotificationsReceived(null);
                                        }

                                        IsLoading = false;
                                    }, "GET", null);


        }

        private void OnNotificationsReceived(List<Notification> notifications)
        {
            // BeginInvoke only queues the call, so handlers can run after IsLoading is already
            // false; the subscriber check happens when the queued call runs.
            DispatcherHelper.UIDispatcher.BeginInvoke(() =>
                                                          {
                                                              if (NotificationsReceived != null)
                                                              {
                                                                  NotificationsReceived(notifications);
                                                              }
                                                          });
            
        }
    }
}
