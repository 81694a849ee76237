/*
 * RTSP body "wifi_connection: Disconnect", the only value its state enum allows; it is sent but
 * not parsed.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public class WiFiConnectionBody : IRtspBody
    {
        public WiFiConnectionBody(WiFiConnectionState state)
        {
            Value = state.ToString();
        }

        public string Name => "wifi_connection";

        public string Value { get; }
    }
}
