/*
 * Playback states; parsing ignores case, so both "playing" and "NOTPLAYING" map here.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public enum PlaybackStatus
    {
        Playing,
        NotPlaying
    }
}
