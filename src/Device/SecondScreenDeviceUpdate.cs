/*
 * A device's id, name and connection kind, all settable, unlike in SecondScreenDevice.
 */
namespace Quavilor.SecondScreen.Device
{
    public class SecondScreenDeviceUpdate
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public SecondScreenConnectionType Type { get; set; }
    }
}
