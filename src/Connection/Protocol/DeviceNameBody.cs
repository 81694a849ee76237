/*
 * RTSP body "device_name: <name>"; the name is sent exactly as passed in.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public class DeviceNameBody : IRtspBody
    {
        public DeviceNameBody(string deviceName)
        {
            Value = deviceName;
        }

        public string Name => "device_name";

        public string Value { get; }
    }
}
