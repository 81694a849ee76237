namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>PC to tablet: the app's version, Major.Minor.Build.Revision.</summary>
    public class VersionBody : IRtspBody
    {
        readonly string version;

        public VersionBody(string version)
        {
            this.version = version;
        }

        public string Name => "version";

        public string Value => version;
    }
}
