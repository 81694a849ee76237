using Quavilor.SecondScreen.Analytics.Events;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Analytics
{
    /// <summary>
    /// Records analytics events. No analytics service is reached: each event goes to the log.
    /// The two statuses are set as a connection goes on and logged with its failed or
    /// disconnected event.
    /// </summary>
    public static class SecondScreenAnalytics
    {
        public static FailedToConnectStatusEventValue FailedToConnectStatus { get; set; }
        public static DisconnectedEventValue DisconnectStatus { get; set; }

        public static void Log(AnalyticsEvent analyticsEvent)
        {
            Diagnostics.Log.Write($"(+) {analyticsEvent.Name} = {analyticsEvent.Value}");
        }
    }
}
