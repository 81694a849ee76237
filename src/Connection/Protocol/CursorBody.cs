namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>PC to tablet: the cursor's shape, by MouseCursorType name.</summary>
    public class CursorBody : IRtspBody
    {
        readonly string cursorType;

        public CursorBody(string cursorType)
        {
            this.cursorType = cursorType;
        }

        public string Name => "cursor";

        public string Value => cursorType;
    }
}
