/*
 * Holds one notification's title, message, creation time and a flag marking it new.
 */
using System;

namespace MediaDownloader.Notifications
{
    public class Notification
    {
        public bool IsNew { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
