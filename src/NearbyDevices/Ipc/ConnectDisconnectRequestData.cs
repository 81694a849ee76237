namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>{"deviceId": "..."}: the device to connect once the current one is disconnected.</summary>
    public class ConnectDisconnectRequestData : IpcRequestData
    {
        public ConnectDisconnectRequestData(string data) : base(data)
        {
            DeviceId = (string)Json["deviceId"];
        }

        public string DeviceId { get; }
    }
}
