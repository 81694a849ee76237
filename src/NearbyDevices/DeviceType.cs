namespace Quavilor.SecondScreen.NearbyDevices
{
    /// <summary>The kind of a device as the Nearby Devices app shows it.</summary>
    public enum DeviceType
    {
        TV
    }
}
