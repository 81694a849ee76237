/*
 * RTSP body "hardware_cursor: Enable" or "Disable", from the enum name; RtspPacket sends it but
 * never parses it.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public class HardwareCursorBody : IRtspBody
    {
        public HardwareCursorBody(HardwareCursorState state)
        {
            Value = state.ToString();
        }

        public string Name => "hardware_cursor";

        public string Value { get; }
    }
}
