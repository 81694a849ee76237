using System.Linq;
using System.Threading.Tasks;
using Quavilor.SecondScreen.Diagnostics;
using Windows.Devices.Enumeration;

namespace Quavilor.SecondScreen.Device
{
    /// <summary>
    /// The sink the wireless display is connected to. Its id holds "WiFiDirect" for a connection
    /// over Wi-Fi Direct and "AspInfra" for one over USB; both are empty with no connection.
    /// </summary>
    public static class RemoteDeviceInformation
    {
        private const string ConnectedSinkSelector = "System.Devices.Aep.IsConnected:=System.StructuredQueryType.Boolean#True";

        public static async Task<string> GetRemoteDeviceId()
        {
            Log.Write("(+)");
            return (await GetRemoteDevice())?.Id ?? string.Empty;
        }

        public static async Task<string> GetRemoteDeviceName()
        {
            Log.Write("(+)");
            return (await GetRemoteDevice())?.Name ?? string.Empty;
        }

        private static async Task<DeviceInformation> GetRemoteDevice()
        {
            return (await DeviceInformation.FindAllAsync(ConnectedSinkSelector)).FirstOrDefault();
        }
    }
}
