/*
 * RTSP body "cursor: <value>"; the cursor type string is sent exactly as given.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public class CursorBody : IRtspBody
    {
        public CursorBody(string cursorType)
        {
            Value = cursorType;
        }

        public string Name => "cursor";

        public string Value { get; }
    }
}
