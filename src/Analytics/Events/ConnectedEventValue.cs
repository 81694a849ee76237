/*
 * Connection kinds a ConnectedEvent carries; each member's name is written verbatim to the log.
 */
namespace Quavilor.SecondScreen.Analytics.Events
{
    public enum ConnectedEventValue
    {
        Usb,
        Miracast
    }
}
