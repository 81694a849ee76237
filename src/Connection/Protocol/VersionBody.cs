/*
 * RTSP body "version: <text>"; the version string is sent exactly as given.
 */
namespace Quavilor.SecondScreen.Connection.Protocol
{
    public class VersionBody : IRtspBody
    {
        public VersionBody(string version)
        {
            Value = version;
        }

        public string Name => "version";

        public string Value { get; }
    }
}
