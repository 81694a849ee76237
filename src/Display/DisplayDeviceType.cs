namespace Quavilor.SecondScreen.Display
{
    /// <summary>What shows a monitor: the PC itself, a Miracast sink, or a second-screen tablet.</summary>
    public enum DisplayDeviceType
    {
        Local,
        Miracast,
        SecondScreen
    }
}
