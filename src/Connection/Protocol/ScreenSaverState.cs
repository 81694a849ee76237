namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>Active wakes the tablet's screen; Inactive blanks it.</summary>
    public enum ScreenSaverState
    {
        Active,
        Inactive
    }
}
