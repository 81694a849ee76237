/*
 * Hardware cursor states; the member names are the literal text HardwareCursorBody sends.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public enum HardwareCursorState
    {
        Enable,
        Disable
    }
}
