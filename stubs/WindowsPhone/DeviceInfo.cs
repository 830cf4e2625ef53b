// Stand-in for the Windows Phone platform: Microsoft.Phone.Info, the device's properties taken
// from this machine.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>Known: DeviceUniqueId (20 bytes, fixed for this machine and user).</summary>
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            switch (propertyName)
            {
                case "DeviceUniqueId":
                    propertyValue = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName));
                    return true;
            }
            propertyValue = null;
            return false;
        }
    }

    public static class DeviceStatus
    {
        public static string DeviceName
        {
            get { return Environment.MachineName; }
        }

        public static string DeviceManufacturer
        {
            get { return RuntimeInformation.OSDescription; }
        }
    }
}
