namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>Tablet to PC: whether the tablet plays media.</summary>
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
