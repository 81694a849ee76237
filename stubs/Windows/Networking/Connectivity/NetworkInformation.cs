// Stand-in for Windows.Networking.Connectivity.NetworkInformation: NetworkStatusChanged is raised
// when the machine file's "wifiDirect", "mobileHotspot" or "usb" part changes.
using Stubs;

namespace Windows.Networking.Connectivity
{
    public delegate void NetworkStatusChangedEventHandler(object sender);

    public static class NetworkInformation
    {
        public static event NetworkStatusChangedEventHandler NetworkStatusChanged;

        static NetworkInformation()
        {
            Machine.Changed += (sender, part) =>
            {
                if (part == "wifiDirect" || part == "mobileHotspot" || part == "usb")
                {
                    NetworkStatusChanged?.Invoke(null);
                }
            };
        }

        /// <summary>
        /// Always gives a profile, which has no members; Windows gives null when there is no
        /// internet connection.
        /// </summary>
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            return new ConnectionProfile();
        }
    }

    public sealed class ConnectionProfile
    {
    }
}
