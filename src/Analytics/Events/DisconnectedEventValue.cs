/*
 * ConnectionEstablished is the zero member, so it is what an unset
 * SecondScreenAnalytics.DisconnectStatus reads.
 */
namespace Quavilor.SecondScreen.Analytics.Events
{
    public enum DisconnectedEventValue
    {
        ConnectionEstablished,
        DisconnectClicked,
        SleepTimeout
    }
}
