using Windows.Devices.Enumeration;

namespace Quavilor.SecondScreen.Device
{
    /// <summary>
    /// A device the second screen can connect to, as a watcher found it.
    /// </summary>
    public class SecondScreenDevice
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public SecondScreenConnectionType ConnectionType { get; private set; }

        /// <summary>The Windows device behind a Miracast sink; null for the other kinds.</summary>
        public DeviceInformation DeviceInformation { get; set; }

        public bool IsUsbSupported { get; set; }

        public SecondScreenDevice(string id, string name, SecondScreenConnectionType connectionType)
        {
            Id = id;
            Name = name;
            ConnectionType = connectionType;
        }
    }
}
