namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>PC to tablet: whether the tablet draws the cursor itself (PC link).</summary>
    public class HardwareCursorBody : IRtspBody
    {
        readonly HardwareCursorState state;

        public HardwareCursorBody(HardwareCursorState state)
        {
            this.state = state;
        }

        public string Name => "hardware_cursor";

        public string Value => state.ToString();
    }
}
