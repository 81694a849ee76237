namespace Quavilor.SecondScreen.Wallpaper
{
    /// <summary>
    /// The desktop wallpaper's kind, sent to the UI app as its int. The first three follow Windows'
    /// BackgroundType values; only Image, Video and ParentalControlPanel have picture files.
    /// </summary>
    public enum WallpaperType
    {
        Image = 0,
        SolidColor = 1,
        Slideshow = 2,
        Video = 3,
        ParentalControlPanel = 4
    }
}
