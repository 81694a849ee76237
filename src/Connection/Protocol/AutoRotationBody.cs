namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>PC to tablet: whether the tablet's rotation turns the PC's display.</summary>
    public class AutoRotationBody : IRtspBody
    {
        readonly AutoRotationState state;

        public AutoRotationBody(AutoRotationState state)
        {
            this.state = state;
        }

        public string Name => "auto_rotation";

        public string Value => state.ToString();
    }
}
