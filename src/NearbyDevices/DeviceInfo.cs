/*
 * Holds one device's id, name, kind and connection state for the Nearby Devices app; all but the
 * state are fixed at construction, and afterwards the state changes only through
 * SetConnectionState.
 */
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.NearbyDevices
{
    /// <summary>
    /// A device as sent to the Nearby Devices app (JSON: deviceId, name, deviceType,
    /// connectionState).
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// When name is omitted, Name stays null.
        /// </summary>
        public DeviceInfo(string id, DeviceType deviceType, ConnectionState connectionState, string name = null)
        {
            DeviceId = id;
            DeviceType = deviceType;
            ConnectionState = connectionState;
            Name = name;
        }

        public string DeviceId { get; }
        public string Name { get; }
        public DeviceType DeviceType { get; }
        public ConnectionState ConnectionState { get; private set; }

        public void SetConnectionState(ConnectionState state)
        {
            Log.Write("(+)");
            ConnectionState = state;
        }
    }
}
