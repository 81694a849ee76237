/*
 * Analytics event named ConnectingDeviceEvent; its only possible value, Connect, is logged by
 * name.
 */
namespace Quavilor.SecondScreen.Analytics.Events
{
    public class ConnectingDeviceEvent : AnalyticsEvent
    {
        public ConnectingDeviceEvent(ConnectingDeviceEventValue value)
            : base(value)
        {
        }
    }
}
