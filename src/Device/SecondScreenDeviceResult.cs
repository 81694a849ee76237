namespace Quavilor.SecondScreen.Device
{
    /// <summary>How a watcher's enumeration ended; sent to the UI app as an int.</summary>
    public enum SecondScreenDeviceResult
    {
        Success,
        Aborted
    }
}
