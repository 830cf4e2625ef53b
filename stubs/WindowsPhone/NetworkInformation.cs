// Stand-in for the Windows Phone platform: Microsoft.Phone.Net.NetworkInformation, the phone's
// network type as a setting of the host.
using System;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None = 0,
        Ethernet = 6,
        Wireless80211 = 71,
        MobileBroadbandGsm = 145,
        MobileBroadbandCdma = 146
    }

    public class NetworkInterface
    {
        private static NetworkInterfaceType _type = FromSetting(Environment.GetEnvironmentVariable("PHONE_NETWORK"));

        /// <summary>
        /// The phone's connection: set by the host or a test (or PHONE_NETWORK: none, wifi, ethernet,
        /// gsm, cdma), Wi-Fi by default.
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>A setting's text (none, wifi, ethernet, gsm, cdma or an enum name); Wi-Fi when empty.</summary>
        public static NetworkInterfaceType FromSetting(string setting)
        {
            switch ((setting ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "":
                case "wifi":
                    return NetworkInterfaceType.Wireless80211;
                case "none":
                    return NetworkInterfaceType.None;
                case "ethernet":
                    return NetworkInterfaceType.Ethernet;
                case "gsm":
                    return NetworkInterfaceType.MobileBroadbandGsm;
                case "cdma":
                    return NetworkInterfaceType.MobileBroadbandCdma;
                default:
                    return (NetworkInterfaceType)Enum.Parse(typeof(NetworkInterfaceType), setting, true);
            }
        }
    }
}
