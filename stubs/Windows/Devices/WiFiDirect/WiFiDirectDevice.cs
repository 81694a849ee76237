// Stand-in for Windows.Devices.WiFiDirect.WiFiDirectDevice: a Wi-Fi Direct link to a sink of the
// machine file's "miracastSinks"; it connects to a paired sink and brings "wifiDirect.inUse" up.
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.Devices.Enumeration;

namespace Windows.Devices.WiFiDirect
{
    public sealed class WiFiDirectDevice
    {
        public WiFiDirectConnectionStatus ConnectionStatus { get; private set; }

        /// <summary>Null when the sink is not in range.</summary>
        public static Task<WiFiDirectDevice> FromIdAsync(string deviceId)
        {
            return Task.Run(() =>
            {
                if (DeviceInformation.FindSink(deviceId, out JObject sink) < 0)
                {
                    return null;
                }

                bool isPaired = (string)sink["pairing"] == "AlreadyPaired";
                if (isPaired)
                {
                    Machine.Set("wifiDirect.inUse", true);
                }

                return new WiFiDirectDevice { ConnectionStatus = isPaired ? WiFiDirectConnectionStatus.Connected : WiFiDirectConnectionStatus.Disconnected };
            });
        }
    }

    public enum WiFiDirectConnectionStatus
    {
        Disconnected,
        Connected
    }
}
