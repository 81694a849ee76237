namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>A message to the Nearby Devices app: its type and its JSON data.</summary>
    public class IpcBase
    {
        public IpcBase(IpcType type, string data)
        {
            Type = type;
            Data = data;
        }

        public IpcType Type { get; }
        public string Data { get; }
    }
}
