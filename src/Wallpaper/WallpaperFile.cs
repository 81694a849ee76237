namespace Quavilor.SecondScreen.Wallpaper
{
    /// <summary>
    /// One monitor's wallpaper picture. MonitorDevicePath has the
    /// \\?\DISPLAY#...#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7} form.
    /// </summary>
    public class WallpaperFile
    {
        public string FilePath { get; set; }
        public string MonitorDevicePath { get; set; }
    }
}
