/*
 * A response carrying only a status code, with the reason fixed at None.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    public class DisconnectResponseData : IpcResponseData
    {
        public DisconnectResponseData(StatusCode statusCode) : base(statusCode, Reason.None) { }
    }
}
