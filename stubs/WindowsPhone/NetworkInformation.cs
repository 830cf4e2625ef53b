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
        /// gsm, cdma), Wi-Fi by default. A change is announced as the phone does, through
        /// NetworkChange.NetworkAddressChanged.
        /// </summary>
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get { return _type; }
            set
            {
                bool changed = _type != value;
                _type = value;
                if (changed)
                {
                    System.Net.NetworkInformation.NetworkChange.RaiseNetworkAddressChanged();
                }
            }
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

namespace System.Net.NetworkInformation
{
    public delegate void NetworkAddressChangedEventHandler(object sender, EventArgs e);

    /// <summary>Silverlight's NetworkChange, raised when the host changes the phone's connection.</summary>
    public static class NetworkChange
    {
        public static event NetworkAddressChangedEventHandler NetworkAddressChanged;

        internal static void RaiseNetworkAddressChanged()
        {
            NetworkAddressChangedEventHandler handler = NetworkAddressChanged;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }
}
