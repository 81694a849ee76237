/*
 * Analytics event named FailedToConnectStatusEvent, carrying one FailedToConnectStatusEventValue
 * logged by member name.
 */
namespace Quavilor.SecondScreen.Analytics.Events
{
    public class FailedToConnectStatusEvent : AnalyticsEvent
    {
        public FailedToConnectStatusEvent(FailedToConnectStatusEventValue value)
            : base(value)
        {
        }
    }
}
