/*
 * The reply to a settings request: a status with reason None.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    public class SettingsResponseData : IpcResponseData
    {
        public SettingsResponseData(StatusCode statusCode) : base(statusCode, Reason.None) { }
    }
}
