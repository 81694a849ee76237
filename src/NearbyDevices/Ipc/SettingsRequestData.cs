/*
 * A settings request, with no fields beyond what its base parses.
 */
namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    public class SettingsRequestData : IpcRequestData
    {
        public SettingsRequestData(string data) : base(data) { }
    }
}
