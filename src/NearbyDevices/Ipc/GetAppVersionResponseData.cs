using Windows.ApplicationModel;

namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>Adds "appVersion": "Major.Minor.Build.Revision" of the app's package.</summary>
    public class GetAppVersionResponseData : IpcResponseData
    {
        public GetAppVersionResponseData(StatusCode statusCode) : base(statusCode, Reason.None)
        {
            var version = Package.Current.Id.Version;
            AppVersion = string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }

        public string AppVersion { get; }
    }
}
