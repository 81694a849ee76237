/*
 * Implements the callbacks by turning each one into a single ValueSet message on an
 * AppServiceConnection handed in by the caller. Each method puts its arguments into the set under
 * their parameter names. Send then adds a "Method" key holding the calling method's name, logs it
 * and sends the message. The response the UI app returns is discarded.
 */
using Quavilor.SecondScreen.Diagnostics;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Quavilor.SecondScreen.AppService
{
    /// <summary>
    /// Sends each callback to the UI app as one message: "Method" is the callback's name, and its
    /// arguments follow under their parameter names.
    /// </summary>
    public class SecondScreenDesktopCallback : ISecondScreenDesktopCallback
    {
        /// <summary>
        /// Supplied by the constructor and never replaced; every message goes through it.
        /// </summary>
        readonly AppServiceConnection connection;

        public SecondScreenDesktopCallback(AppServiceConnection connection)
        {
            this.connection = connection;
        }

        public void OnIpcResponseUpdated(int ipcType, string data) => Send(new ValueSet { [nameof(ipcType)] = ipcType, [nameof(data)] = data });
        public void OnWallpaperSettingsChanged(int type, int backgroundColor) => Send(new ValueSet { [nameof(type)] = type, [nameof(backgroundColor)] = backgroundColor });
        /// <summary>
        /// These three callbacks send identical sets, so only the Method key, which is their own
        /// name, tells them apart.
        /// </summary>
        public void OnDeviceAdded(string id, string name, int type) => Send(Device(id, name, type));
        public void OnDeviceRemoved(string id, string name, int type) => Send(Device(id, name, type));
        public void OnDeviceUpdated(string id, string name, int type) => Send(Device(id, name, type));
        public void OnDeviceEnumerationCompleted(int result) => Send(new ValueSet { [nameof(result)] = result });
        public void OnMobileHotspotStateChanged(bool isOn) => Send(new ValueSet { [nameof(isOn)] = isOn });
        public void OnProjectionFailed(string reason) => Send(new ValueSet { [nameof(reason)] = reason });
        public void OnConnecting(string id, string name, int type) => Send(Device(id, name, type));

        /// <summary>
        /// Starts from the device set and adds the display JSON and the USB flag, giving five keys
        /// plus Method.
        /// </summary>
        public void OnConnected(string id, string name, int type, string displaysJson, bool isUsb)
        {
            var message = Device(id, name, type);
            message[nameof(displaysJson)] = displaysJson;
            message[nameof(isUsb)] = isUsb;
            Send(message);
        }

        /// <summary>
        /// Callbacks without arguments send a set that holds only the Method key.
        /// </summary>
        public void OnDisconnected() => Send(new ValueSet());
        public void OnUibcSettingsChanged(bool isUibcEnabled) => Send(new ValueSet { [nameof(isUibcEnabled)] = isUibcEnabled });
        public void OnDisplaySettingsChanged(string displaysJson) => Send(new ValueSet { [nameof(displaysJson)] = displaysJson });
        public void OnTcpConnected() => Send(new ValueSet());
        public void OnTcpDisconnected() => Send(new ValueSet());
        public void OnMccStatusUpdated(bool isMcc) => Send(new ValueSet { [nameof(isMcc)] = isMcc });

        /// <summary>
        /// Shared by the device callbacks, so their key names stay id, name and type.
        /// </summary>
        static ValueSet Device(string id, string name, int type)
        {
            return new ValueSet { [nameof(id)] = id, [nameof(name)] = name, [nameof(type)] = type };
        }

        /// <summary>
        /// async void, so callers return before the send finishes and cannot observe its result or
        /// failure. CallerMemberName fills method with the calling callback's name, for example
        /// OnDisconnected.
        /// </summary>
        async void Send(ValueSet message, [CallerMemberName] string method = "")
        {
            Log.Write("(+) " + method);

            // Set after the arguments, so this key always names the callback; OnTcpConnected sends
            // just { Method: "OnTcpConnected" }.
            message["Method"] = method;
            // The AppServiceResponse is awaited but not inspected.
            await connection.SendMessageAsync(message);
        }
    }
}
