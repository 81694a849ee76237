using System.Collections.Generic;
using System.Linq;

namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>Adds "devices": the list as it was when the response was made.</summary>
    public class AllDeviceStateResponseData : IpcResponseData
    {
        public AllDeviceStateResponseData(List<DeviceInfo> devices, StatusCode statusCode, Reason reason = Reason.None) : base(statusCode, reason)
        {
            Devices = devices.ToList();
        }

        public List<DeviceInfo> Devices { get; }
    }
}
