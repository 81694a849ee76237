/*
 * Reads the deviceId whose state is asked for. It is null when the JSON lacks that key.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>{"deviceId": "..."}</summary>
    public class DeviceStateRequestData : IpcRequestData
    {
        public DeviceStateRequestData(string data) : base(data)
        {
            DeviceId = (string)Json["deviceId"];
        }

        public string DeviceId { get; }
    }
}
