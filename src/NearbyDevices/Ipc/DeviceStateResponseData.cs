/*
 * Keeps the given DeviceInfo reference as is, unlike AllDeviceStateResponseData, which copies its
 * list. The status and reason go to the base.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>Adds "device" (a DeviceInfo, or null).</summary>
    public class DeviceStateResponseData : IpcResponseData
    {
        public DeviceStateResponseData(DeviceInfo device, StatusCode statusCode, Reason reason = Reason.None) : base(statusCode, reason)
        {
            Device = device;
        }

        public DeviceInfo Device { get; }
    }
}
