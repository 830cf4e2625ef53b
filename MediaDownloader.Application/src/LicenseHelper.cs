using System;
using System.Globalization;
using MediaDownloader.Http;

namespace MediaDownloader.Application
{
    /// <summary>
    /// Asks the licence server how much of the trial is left for this device.
    /// </summary>
    public static class LicenseHelper
    {
        public const string TrialTimeLeftUrlFormat = "http://licensing.example/trial?device={0}&name={1}&manufacturer={2}";

        /// <summary>
        /// The server answers the time left as a time span ("d.hh:mm:ss"). Any failure (no network,
        /// a refusal, an answer that is no time span) calls back with TimeSpan.MinValue.
        /// </summary>
        public static void QueryTrialTimeLeft(string deviceId, string deviceName, string deviceManufacturer, Action<TimeSpan> callback)
        {
            var url = string.Format(TrialTimeLeftUrlFormat, Uri.EscapeDataString(deviceId ?? string.Empty),
                Uri.EscapeDataString(deviceName ?? string.Empty), Uri.EscapeDataString(deviceManufacturer ?? string.Empty));
            HttpUtil.Instance.GetData(url, answer =>
                {
                    TimeSpan timeLeft;
                    if (string.IsNullOrEmpty(answer) || !TimeSpan.TryParse(answer.Trim(), CultureInfo.InvariantCulture, out timeLeft))
                    {
                        timeLeft = TimeSpan.MinValue;
                    }
                    callback(timeLeft);
                });
        }
    }
}
