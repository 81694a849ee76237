/*
 * Values for ConnectingDeviceEvent; the single member Connect appears in the log by name.
 */
namespace Quavilor.SecondScreen.Analytics.Events
{
    public enum ConnectingDeviceEventValue
    {
        Connect
    }
}
