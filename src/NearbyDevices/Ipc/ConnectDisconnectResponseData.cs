/*
 * A response carrying only a status code; the reason is always None.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    public class ConnectDisconnectResponseData : IpcResponseData
    {
        public ConnectDisconnectResponseData(StatusCode statusCode) : base(statusCode, Reason.None) { }
    }
}
