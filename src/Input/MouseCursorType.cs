namespace Quavilor.SecondScreen.Input
{
    /// <summary>The PC cursor's shapes, named after the standard Windows cursors.</summary>
    public enum MouseCursorType
    {
        Arrow,
        IBeam,
        Wait,
        AppStarting,
        Cross,
        Hand,
        No,
        SizeAll,
        SizeNS,
        SizeWE
    }
}
