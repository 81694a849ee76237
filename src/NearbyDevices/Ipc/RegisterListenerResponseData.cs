/*
 * The reply to a register-listener request, which carries only a status; its reason is always
 * None.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    public class RegisterListenerResponseData : IpcResponseData
    {
        public RegisterListenerResponseData(StatusCode statusCode) : base(statusCode, Reason.None) { }
    }
}
