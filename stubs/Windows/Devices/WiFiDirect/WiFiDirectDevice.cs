// Stand-in for Windows.Devices.WiFiDirect.WiFiDirectDevice: a Wi-Fi Direct link to a sink of the
// machine file's "miracastSinks", connected when the sink is paired.
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Windows.Devices.Enumeration;

namespace Windows.Devices.WiFiDirect
{
    public sealed class WiFiDirectDevice
    {
        public WiFiDirectConnectionStatus ConnectionStatus { get; private set; }

        /// <summary>Null when the sink is not in range.</summary>
        public static Task<WiFiDirectDevice> FromIdAsync(string deviceId)
        {
            bool isFound = DeviceInformation.FindSink(deviceId, out JObject sink) >= 0;
            bool isPaired = isFound && (string)sink["pairing"] == "AlreadyPaired";
            return Task.FromResult(isFound ? new WiFiDirectDevice { ConnectionStatus = isPaired ? WiFiDirectConnectionStatus.Connected : WiFiDirectConnectionStatus.Disconnected } : null);
        }
    }

    public enum WiFiDirectConnectionStatus
    {
        Disconnected,
        Connected
    }
}
