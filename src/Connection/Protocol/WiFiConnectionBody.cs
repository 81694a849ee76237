namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>PC to tablet: asks the tablet to leave its Wi-Fi network.</summary>
    public class WiFiConnectionBody : IRtspBody
    {
        readonly WiFiConnectionState state;

        public WiFiConnectionBody(WiFiConnectionState state)
        {
            this.state = state;
        }

        public string Name => "wifi_connection";

        public string Value => state.ToString();
    }
}
