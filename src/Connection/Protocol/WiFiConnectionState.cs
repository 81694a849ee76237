/*
 * The only Wi-Fi connection state; its name is WiFiConnectionBody's value.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public enum WiFiConnectionState
    {
        Disconnect
    }
}
