/*
 * A version request with no fields; the base parses its data anyway.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    public class GetAppVersionRequestData : IpcRequestData
    {
        public GetAppVersionRequestData(string data) : base(data) { }
    }
}
