/*
 * Reads deviceId from the request JSON. It is null when the key is missing or the data is empty.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>{"deviceId": "..."}</summary>
    public class ConnectRequestData : IpcRequestData
    {
        public ConnectRequestData(string data) : base(data)
        {
            DeviceId = (string)Json["deviceId"];
        }

        public string DeviceId { get; }
    }
}
