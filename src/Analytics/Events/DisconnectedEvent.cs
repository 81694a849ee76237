/*
 * Analytics event named DisconnectedEvent, carrying one DisconnectedEventValue logged by its
 * member name.
 */
namespace Quavilor.SecondScreen.Analytics.Events
{
    public class DisconnectedEvent : AnalyticsEvent
    {
        public DisconnectedEvent(DisconnectedEventValue value)
            : base(value)
        {
        }
    }
}
