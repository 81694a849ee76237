/*
 * Analytics event, logged as "ConnectedEvent = Usb" or "ConnectedEvent = Miracast".
 */
namespace Quavilor.SecondScreen.Analytics.Events
{
    public class ConnectedEvent : AnalyticsEvent
    {
        public ConnectedEvent(ConnectedEventValue value)
            : base(value)
        {
        }
    }
}
