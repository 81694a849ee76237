/*
 * A response with a status code and an optional reason that defaults to None.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    public class ConnectResponseData : IpcResponseData
    {
        public ConnectResponseData(StatusCode statusCode, Reason reason = Reason.None) : base(statusCode, reason) { }
    }
}
