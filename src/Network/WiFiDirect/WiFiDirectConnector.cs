/*
 * Wraps two Windows device steps, pairing a device and opening a Wi-Fi Direct link to it. Each
 * returns only the status the platform reports.
 */
using System.Threading.Tasks;
using Quavilor.SecondScreen.Diagnostics;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFiDirect;

namespace Quavilor.SecondScreen.Network.WiFiDirect
{
    public class WiFiDirectConnector
    {
        public async Task<DevicePairingResultStatus> RequestPairDeviceAsync(DeviceInformationPairing pairing)
        {
            Log.Write("(+)");

            var result = await pairing.PairAsync();
            Log.Write("Status = " + result.Status);
            // Only the status is passed on; the caller decides what a failed or already-paired
            // result means.
            return result.Status;
        }

        public async Task<WiFiDirectConnectionStatus> ConnectWiFiDirectAsync(DeviceInformation device)
        {
            Log.Write("(+)");

            var wiFiDirectDevice = await WiFiDirectDevice.FromIdAsync(device.Id);
            // A null device from FromIdAsync is reported as Disconnected instead of throwing.
            var status = wiFiDirectDevice?.ConnectionStatus ?? WiFiDirectConnectionStatus.Disconnected;
            Log.Write("Status = " + status);
            return status;
        }
    }
}
