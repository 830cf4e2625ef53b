using System;
using Microsoft.Phone.Info;

namespace MediaDownloader.Application
{
    /// <summary>
    /// The phone's identity as the licence server is told it.
    /// </summary>
    public static class DeviceHelper
    {
        /// <summary>
        /// The device's unique id in hex, or null when the phone does not give it.
        /// </summary>
        public static string DeviceID
        {
            get
            {
                object id;
                if (!DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out id) || !(id is byte[]))
                {
                    return null;
                }
                return BitConverter.ToString((byte[])id).Replace("-", string.Empty);
            }
        }

        public static string DeviceName
        {
            get { return DeviceStatus.DeviceName; }
        }

        public static string DeviceManufacturer
        {
            get { return DeviceStatus.DeviceManufacturer; }
        }
    }
}
