/*
 * Sixteen callbacks, one per kind of report, whose parameters are only ints, strings and bools, so
 * each call fits into one ValueSet message for the UI app.
 */
namespace Quavilor.SecondScreen.AppService
{
    /// <summary>
    /// Every event the services report to the UI app.
    /// </summary>
    public interface ISecondScreenDesktopCallback
    {
        void OnIpcResponseUpdated(int ipcType, string data);
        void OnWallpaperSettingsChanged(int type, int backgroundColor);
        /// <summary>
        /// Added, removed, updated and connecting reports share one id, name and type shape, which
        /// the implementation packs identically.
        /// </summary>
        void OnDeviceAdded(string id, string name, int type);
        void OnDeviceRemoved(string id, string name, int type);
        void OnDeviceUpdated(string id, string name, int type);
        void OnDeviceEnumerationCompleted(int result);
        void OnMobileHotspotStateChanged(bool isOn);
        void OnProjectionFailed(string reason);
        void OnConnecting(string id, string name, int type);
        void OnConnected(string id, string name, int type, string displaysJson, bool isUsb);
        void OnDisconnected();
        void OnUibcSettingsChanged(bool isUibcEnabled);
        void OnDisplaySettingsChanged(string displaysJson);
        void OnTcpConnected();
        void OnTcpDisconnected();
        void OnMccStatusUpdated(bool isMcc);
    }
}
