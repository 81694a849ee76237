namespace Quavilor.SecondScreen.MCF.Message
{
    /// <summary>The phone's answer to a CheckPackageRequest; version 0 = an old app that reports none.</summary>
    public class CheckPackageResponse
    {
        public long Version { get; private set; }

        public CheckPackageResponse(long version)
        {
            Version = version;
        }
    }
}
