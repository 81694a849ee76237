namespace Quavilor.SecondScreen.NearbyDevices
{
    /// <summary>A device's state as reported to the Nearby Devices app.</summary>
    public enum ConnectionState
    {
        Connected,
        Connecting,
        Disconnected
    }
}
