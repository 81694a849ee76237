/*
 * Auto-rotation states; a member's ToString becomes AutoRotationBody's value text.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public enum AutoRotationState
    {
        On,
        Off
    }
}
