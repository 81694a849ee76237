/*
 * A disconnect request with no fields; empty data parses as an empty object.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    public class DisconnectRequestData : IpcRequestData
    {
        public DisconnectRequestData(string data) : base(data) { }
    }
}
