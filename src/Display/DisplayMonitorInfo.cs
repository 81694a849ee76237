namespace Quavilor.SecondScreen.Display
{
    /// <summary>One active monitor, as sent to the UI app in the displays JSON.</summary>
    public class DisplayMonitorInfo
    {
        /// <summary>The number Windows gives the display (n in \\.\DISPLAYn).</summary>
        public int MonitorNumber { get; internal set; }
        public string MonitorName { get; set; }
        public bool IsMiracast { get; internal set; }
        public bool IsSecondScreen { get; internal set; }
        public DisplayDeviceType DeviceType { get; internal set; }
        /// <summary>The current topology, the same for every monitor.</summary>
        public DisplayMode Mode { get; internal set; }
        public DisplayOrientation Orientation { get; internal set; }
    }
}
