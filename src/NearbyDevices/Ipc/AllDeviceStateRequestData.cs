/*
 * Reads no fields, but the base class still parses any data it is given.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    public class AllDeviceStateRequestData : IpcRequestData
    {
        public AllDeviceStateRequestData(string data) : base(data) { }
    }
}
