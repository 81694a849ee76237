/*
 * The action a register-listener request asks for: Register is 0 and Deregister is 1.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    public enum RegisterListenerAction
    {
        Register,
        Deregister
    }
}
