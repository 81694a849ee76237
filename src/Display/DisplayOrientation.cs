namespace Quavilor.SecondScreen.Display
{
    /// <summary>A display's rotation; each value is its angle in degrees.</summary>
    public enum DisplayOrientation
    {
        Landscape = 0,
        Portrait = 90,
        LandscapeFlipped = 180,
        PortraitFlipped = 270
    }
}
