/*
 * RTSP body written as "auto_rotation: On" or "auto_rotation: Off", taken from the state's enum
 * name.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public class AutoRotationBody : IRtspBody
    {
        public AutoRotationBody(AutoRotationState state)
        {
            Value = state.ToString();
        }

        public string Name => "auto_rotation";

        public string Value { get; }
    }
}
