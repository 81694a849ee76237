/*
 * Body that is both sent and parsed, e.g. "playback_status: Playing"; RtspPacket maps Parameter
 * back to this type.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public class PlaybackStatusBody : IRtspBody
    {
        public const string Parameter = "playback_status";

        public PlaybackStatusBody(PlaybackStatus status)
        {
            Status = status;
        }

        public PlaybackStatus Status { get; }

        public string Name => Parameter;

        public string Value => Status.ToString();
    }
}
