/*
 * Screen saver body "screen_saver: Active" or "Inactive"; RtspPacket parses it case-insensitively,
 * looking it up through Parameter.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public class ScreenSaverBody : IRtspBody
    {
        public const string Parameter = "screen_saver";

        public ScreenSaverBody(ScreenSaverState state)
        {
            State = state;
        }

        public ScreenSaverState State { get; }

        public string Name => Parameter;

        public string Value => State.ToString();
    }
}
