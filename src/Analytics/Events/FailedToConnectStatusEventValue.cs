/*
 * Unknown is the zero member, so it is what an unset SecondScreenAnalytics.FailedToConnectStatus
 * reads.
 */
namespace Quavilor.SecondScreen.Analytics.Events
{
    public enum FailedToConnectStatusEventValue
    {
        Unknown,
        DeviceFound,
        ConnectionFailed,
        NotFound,
        ServerNotConnected
    }
}
