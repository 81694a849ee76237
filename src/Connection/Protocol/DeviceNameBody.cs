namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>PC to tablet: the PC's name.</summary>
    public class DeviceNameBody : IRtspBody
    {
        readonly string deviceName;

        public DeviceNameBody(string deviceName)
        {
            this.deviceName = deviceName;
        }

        public string Name => "device_name";

        public string Value => deviceName;
    }
}
