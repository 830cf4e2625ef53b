// Stand-in for the Windows Phone platform: the launchers of Microsoft.Phone.Tasks and the store's
// licence (Microsoft.Phone.Marketplace). Each launcher shows what it carries as one line.
using System;
using WindowsPhone;

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications = 1
    }

    public class EmailComposeTask
    {
        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public void Show()
        {
            Host.Show("email", TaskLine.Of("To", To, "Subject", Subject, "Body", Body));
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
            Host.Show("marketplace review", "review this app");
        }
    }

    public class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            Host.Show("marketplace", TaskLine.Of("ContentType", ContentType.ToString(), "Content", "this app"));
        }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            Host.Show("browser", TaskLine.Of("Uri", Uri == null ? null : Uri.OriginalString));
        }
    }

    public class MediaPlayerLauncher
    {
        /// <summary>An absolute address, or a relative path in isolated storage.</summary>
        public Uri Media { get; set; }

        public void Show()
        {
            if (Media == null)
            {
                throw new InvalidOperationException("Media is not set");
            }
            Host.Show("media player", TaskLine.Of("Media", Media.OriginalString));
        }
    }

    internal static class TaskLine
    {
        /// <summary>"Name=value; ..." for the values set, line breaks written as \n.</summary>
        internal static string Of(params string[] namesAndValues)
        {
            var parts = new System.Collections.Generic.List<string>();
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                if (namesAndValues[i + 1] != null)
                {
                    parts.Add(namesAndValues[i] + "=" + namesAndValues[i + 1].Replace("\r", string.Empty).Replace("\n", "\\n"));
                }
            }
            return string.Join("; ", parts);
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        /// <summary>What the store answers: true, unpaid.</summary>
        public bool IsTrial()
        {
            return true;
        }
    }
}
