/*
 * Connects IPC requests from a desktop client to second-screen projection and to a companion
 * nearby-devices app. A request enters through the public Process, which records its type and data
 * and registers the service (projection events hooked, discovery started). It then dispatches to a
 * handler and returns that handler's JSON through DesktopCallback. Separately, projection events
 * and the discovery watcher update the shared SearchedDevices list and push state changes to the
 * companion app by launching a URI, but only while registered and while that app's package is
 * installed. ConnectingDeviceId and ConnectedDeviceId carry the connect flow across these
 * asynchronous events.
 */
using Quavilor.SecondScreen.AppService;
using Quavilor.SecondScreen.Device;
using Quavilor.SecondScreen.Device.Mcf;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Display;
using Quavilor.SecondScreen.NearbyDevices;
using Quavilor.SecondScreen.NearbyDevices.Ipc;
using Quavilor.SecondScreen.Projection;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Windows.System;

namespace Quavilor.SecondScreen
{
    /// <summary>
    /// Single shared instance reached through Current. Its state is touched both by IPC requests
    /// and by event callbacks, which is why it keeps separate locks for requests, the watcher and
    /// the device list.
    /// </summary>
    public class NearbyDevicesService
    {
        /// <summary>
        /// Checked by IsNearbyDevicesInstalled before every push; if no package with this family
        /// name is found for the current user, the service deregisters.
        /// </summary>
        private const string NearbyDevicesPackageFamilyName = "QUAVILORELECTRONICSCoLtd.QuavilorMyDevices_wyx1vj98g3asy";

        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode runs this factory once, on the first
        /// read of Current, even when several threads read it at the same time.
        /// </summary>
        static readonly Lazy<NearbyDevicesService> current = new Lazy<NearbyDevicesService>(() =>
        {
            return new NearbyDevicesService();
        });

        /// <summary>
        /// Created by StartMcfDiscovery and set back to null by StopMcfDiscovery, so null means
        /// discovery is stopped; every access happens under deviceWatcherLock.
        /// </summary>
        private ISecondScreenDeviceWatcher mcfDeviceWatcher;

        /// <summary>
        /// Set by Process under processLock; the handlers read this and CurrentRequestData instead
        /// of taking parameters.
        /// </summary>
        public IpcType CurrentIpcType { get; private set; }
        public string CurrentRequestData { get; private set; }

        public ISecondScreenDesktopCallback DesktopCallback { get; set; }

        public bool IsRegistered { get; private set; }

        /// <summary>
        /// Target for the next ConnectSecondScreen call, cleared when a connection completes or
        /// fails; if it is still set when a disconnect arrives, a new connection to it is started.
        /// </summary>
        public string ConnectingDeviceId { get; private set; }
        /// <summary>
        /// Set from the Connected event, with Miracast ids already converted, and read by
        /// Current_Disconnected and by Connect to recognise a repeat request.
        /// </summary>
        public string ConnectedDeviceId { get; private set; }

        /// <summary>
        /// Devices found by the discovery watcher; entries are only added here and are changed in
        /// place by UpdateConnectionState. Code in this class uses it under searchedDevicesLock.
        /// </summary>
        public List<DeviceInfo> SearchedDevices { get; private set; } = new List<DeviceInfo>();
        private object searchedDevicesLock = new object();

        private object deviceWatcherLock = new object();
        /// <summary>
        /// Serializes Process so that one request's type and data cannot be overwritten by another
        /// request while it is being dispatched.
        /// </summary>
        private object processLock = new object();

        public static NearbyDevicesService Current
        {
            get
            {
                return current.Value;
            }
        }

        /// <summary>
        /// Idempotent through IsRegistered. Process calls it before every request, so even a
        /// request asking to deregister first registers, and only then deregisters in
        /// RegisterListener.
        /// </summary>
        private void Register()
        {
            if (IsRegistered)
            {
                return;
            }

            IsRegistered = true;
            RegisterEvents();
            StartMcfDiscovery();
            Log.Write("Registered");
        }

        /// <summary>
        /// Also called from OnActionChanged when the companion package is missing. Later pushes are
        /// then dropped until the next request registers again.
        /// </summary>
        private void Deregister()
        {
            if (!IsRegistered)
            {
                return;
            }

            IsRegistered = false;
            DeregisterEvents();
            StopMcfDiscovery();
            Log.Write("Deregistered");
        }

        private void RegisterEvents()
        {
            Log.Write("(+)");
            // Removing the handlers first keeps each one attached at most once if RegisterEvents
            // runs again; removing a handler that is not attached does nothing on an ordinary
            // event.
            DeregisterEvents();

            ProjectionDevice.Current.Connected += Current_Connected;
            ProjectionDevice.Current.Connecting += Current_Connecting;
            ProjectionDevice.Current.Disconnected += Current_Disconnected;
            ProjectionDevice.Current.ProjectionFailed += Current_ProjectionFailed;
        }

        private void DeregisterEvents()
        {
            Log.Write("(+)");
            ProjectionDevice.Current.Connected -= Current_Connected;
            ProjectionDevice.Current.Connecting -= Current_Connecting;
            ProjectionDevice.Current.Disconnected -= Current_Disconnected;
            ProjectionDevice.Current.ProjectionFailed -= Current_ProjectionFailed;
        }

        private void Current_Connected(string id, SecondScreenConnectionType connectionType, List<DisplayMonitorInfo> displays)
        {
            Log.Write("(+)");
            // Discovery stops on any connection, including one that has no second-screen display.
            StopMcfDiscovery();

            // A connection with no display flagged as a second screen is ignored: no state is
            // pushed and ConnectingDeviceId keeps its value.
            if (!displays.Any(x => x.IsSecondScreen))
            {
                return;
            }

            // Converting the Miracast id lets it match the ids stored in SearchedDevices, which
            // come from the discovery watcher.
            if (connectionType == SecondScreenConnectionType.Miracast)
            {
                id = DeviceIdConverter.ConvertMiracastIdToMcfId(id);
            }

            var device = UpdateConnectionState(id, ConnectionState.Connected);
            ConnectedDeviceId = id;
            ConnectingDeviceId = string.Empty;

            OnDeviceStateActionChanged(device, StatusCode.Success, Reason.None);
        }

        /// <summary>
        /// Stores the id exactly as received; unlike Current_Connected, no Miracast conversion is
        /// done here.
        /// </summary>
        private void Current_Connecting(string id, SecondScreenConnectionType connectionType)
        {
            ConnectingDeviceId = id;

            var device = UpdateConnectionState(id, ConnectionState.Connecting);
            OnDeviceStateActionChanged(device, StatusCode.Success, Reason.None);
        }

        private void Current_Disconnected(object sender, EventArgs e)
        {
            Log.Write("(+)");
            // If ConnectedDeviceId is empty or unknown, UpdateConnectionState builds a new
            // DeviceInfo, and that is what gets reported.
            var device = UpdateConnectionState(ConnectedDeviceId, ConnectionState.Disconnected);

            OnDeviceStateActionChanged(device, StatusCode.Success, Reason.None);

            ConnectedDeviceId = string.Empty;

            // ConnectDisconnectPre sets this id before disconnecting, so a disconnect-then-connect
            // request completes here by connecting to the new device once the old one is gone.
            if (!string.IsNullOrEmpty(ConnectingDeviceId))
            {
                Log.Write("Process IPC_TYPE_REQUEST_CONNECT_DISCONNECT_PRE");
                ConnectSecondScreen();
            }
        }

        private void Current_ProjectionFailed(object sender, string reason)
        {
            Log.Write("(+)");
            // A failure with no pending connect is not reported to the companion app.
            if (string.IsNullOrEmpty(ConnectingDeviceId))
            {
                return;
            }

            var device = UpdateConnectionState(ConnectingDeviceId, ConnectionState.Disconnected);
            ConnectingDeviceId = string.Empty;

            // Maps the reason text: "SmartViewInUse" and "SecondScreenInUse" get their own codes,
            // and any other string, null included, gives FailUnknown.
            var failureReason = Reason.FailUnknown;

            if (reason == "SmartViewInUse")
            {
                failureReason = Reason.FailSmartViewInUse;
            }
            else if (reason == "SecondScreenInUse")
            {
                failureReason = Reason.FailSecondScreenInUse;
            }

            Log.Write("failureReason = " + failureReason.ToString());

            OnDeviceStateActionChanged(device, StatusCode.Fail, failureReason);
        }

        /// <summary>
        /// If the id is in SearchedDevices, the entry is changed in place and returned, so the list
        /// and the pushed state agree. Otherwise a new DeviceInfo built from the id and state alone
        /// is returned, and it is not added to the list.
        /// </summary>
        private DeviceInfo UpdateConnectionState(string deviceId, ConnectionState state)
        {
            Log.Write("state = " + state.ToString());
            lock (searchedDevicesLock)
            {
                var selectedDevice = SearchedDevices.FirstOrDefault(x => x.DeviceId == deviceId);
                if (selectedDevice != null)
                {
                    selectedDevice.SetConnectionState(state);
                    return selectedDevice;
                }
            }

            return new DeviceInfo(deviceId, DeviceType.TV, state);
        }

        /// <summary>
        /// Public entry for IPC requests. The int is cast to IpcType without a range check; values
        /// with no matching case take the default branch of the switch.
        /// </summary>
        public void Process(int ipcType, string requestData)
        {
            lock (processLock)
            {
                Log.Write("(+)");
                CurrentIpcType = (IpcType)ipcType;
                CurrentRequestData = requestData;
                Process();
            }
        }

        private void Process()
        {
            Log.Write("(+)");
            Log.Write("CurrentIpcType = " + CurrentIpcType.ToString());

            IpcResponseData response = null;

            Register();

            switch (CurrentIpcType)
            {
                case IpcType.IPC_TYPE_REQUEST_REGISTER_LISTENER:
                    response = RegisterListener();
                    break;
                case IpcType.IPC_TYPE_REQUEST_CHANGE_SETTINGS:
                    response = ChangeSettings();
                    break;
                case IpcType.IPC_TYPE_REQUEST_CHECK_SETTINGS:
                    response = CheckSettings();
                    break;
                case IpcType.IPC_TYPE_REQUEST_GET_DEVICE_STATE:
                    response = GetDeviceState();
                    break;
                case IpcType.IPC_TYPE_REQUEST_GET_ALL_DEVICE_STATE:
                    response = GetAllDeviceState();
                    break;
                case IpcType.IPC_TYPE_REQUEST_CONNECT:
                    response = Connect();
                    break;
                case IpcType.IPC_TYPE_REQUEST_DISCONNECT:
                    response = Disconnect();
                    break;
                case IpcType.IPC_TYPE_REQUEST_GET_APP_VERSION:
                    response = GetAppVersion();
                    break;
                case IpcType.IPC_TYPE_REQUEST_CONNECT_DISCONNECT_PRE:
                    response = ConnectDisconnectPre();
                    break;
                default:
                    response = GetDefaultResponse();
                    break;
            }

            // Every branch of the switch assigns a response, so response is not null here.
            var data = response.ToJson();
            Log.Write("data = " + data);
            // The numeric request type is sent back with the JSON so the receiver can match the
            // reply to its request; with no callback set, the reply is dropped.
            DesktopCallback?.OnIpcResponseUpdated((int)CurrentIpcType, data);
        }

        /// <summary>
        /// Unknown request types still get a success reply, built with the register-listener
        /// response type.
        /// </summary>
        private IpcResponseData GetDefaultResponse()
        {
            Log.Write("(+)");
            return new RegisterListenerResponseData(StatusCode.Success);
        }

        private IpcResponseData RegisterListener()
        {
            Log.Write("(+)");

            var request = new RegisterListenerRequestData(CurrentRequestData);

            if (request.Action == RegisterListenerAction.Register)
            {
                Register();
            }
            else
            {
                Deregister();
            }

            return new RegisterListenerResponseData(StatusCode.Success);
        }

        private IpcResponseData ChangeSettings()
        {
            Log.Write("(+)");
            var request = new SettingsRequestData(CurrentRequestData);
            return new SettingsResponseData(StatusCode.Success);
        }

        private IpcResponseData CheckSettings()
        {
            Log.Write("(+)");
            var request = new SettingsRequestData(CurrentRequestData);
            return new SettingsResponseData(StatusCode.Success);
        }

        /// <summary>
        /// Fails with FailNotFoundId unless discovery has already found the id. Otherwise the
        /// stored state is first reset to Disconnected, then raised only when the id is the
        /// projection's selected id and projection reports Connecting or Connected. For example, an
        /// entry left as Connected while projection is idle is reported as Disconnected.
        /// </summary>
        private IpcResponseData GetDeviceState()
        {
            Log.Write("(+)");
            var request = new DeviceStateRequestData(CurrentRequestData);

            StartMcfDiscovery();

            lock (searchedDevicesLock)
            {
                if (!SearchedDevices.Any(x => x.DeviceId == request.DeviceId))
                {
                    return new DeviceStateResponseData(null, StatusCode.Fail, Reason.FailNotFoundId);
                }
            }

            var selectedDevice = UpdateConnectionState(request.DeviceId, ConnectionState.Disconnected);

            if (request.DeviceId == ProjectionDevice.Current.SelectedMcfDeviceId)
            {
                switch (ProjectionDevice.Current.SecondScreenState)
                {
                    case Message.ConnectionState.Connecting:
                        selectedDevice = UpdateConnectionState(request.DeviceId, ConnectionState.Connecting);
                        break;
                    case Message.ConnectionState.Connected:
                        selectedDevice = UpdateConnectionState(request.DeviceId, ConnectionState.Connected);
                        break;
                }
            }

            return new DeviceStateResponseData(selectedDevice, StatusCode.Success);
        }

        /// <summary>
        /// An empty list gives a Fail reply that still carries the empty list. Because discovery is
        /// started here, devices found later reach the companion app as pushes from AddDevice.
        /// </summary>
        private IpcResponseData GetAllDeviceState()
        {
            Log.Write("(+)");

            var request = new AllDeviceStateRequestData(CurrentRequestData);

            StartMcfDiscovery();

            lock (searchedDevicesLock)
            {
                if (!SearchedDevices.Any())
                {
                    return new AllDeviceStateResponseData(SearchedDevices, StatusCode.Fail, Reason.FailNotFoundId);
                }

                return new AllDeviceStateResponseData(SearchedDevices, StatusCode.Success);
            }
        }

        /// <summary>
        /// Each rejection is both returned and pushed to the companion app as a device-state
        /// notification. The mobile hotspot check comes first. In any projection state other than
        /// Connected, including Connecting, a new connection is started. A success reply only means
        /// the attempt began; its outcome arrives later through the projection events.
        /// </summary>
        private IpcResponseData Connect()
        {
            Log.Write("(+)");

            var request = new ConnectRequestData(CurrentRequestData);

            var device = new DeviceInfo(request.DeviceId, DeviceType.TV, ConnectionState.Disconnected);

            if (ProjectionDevice.Current.IsMobileHotspotOn)
            {
                OnDeviceStateActionChanged(device, StatusCode.Fail, Reason.FailMobileHotspotOn);
                return new ConnectResponseData(StatusCode.Fail, Reason.FailMobileHotspotOn);
            }

            switch (ProjectionDevice.Current.SecondScreenState)
            {
                // Same device: the reply is FailSameAsConnectedDevice and the device is reported
                // as Connected. A different device gives FailDifferentFromConnectedDevice, and the
                // caller must disconnect first, as ConnectDisconnectPre does.
                case Message.ConnectionState.Connected:
                    if (request.DeviceId == ConnectedDeviceId)
                    {
                        device.SetConnectionState(ConnectionState.Connected);
                        OnDeviceStateActionChanged(device, StatusCode.Fail, Reason.FailSameAsConnectedDevice);
                        return new ConnectResponseData(StatusCode.Fail, Reason.FailSameAsConnectedDevice);
                    }
                    else
                    {
                        OnDeviceStateActionChanged(device, StatusCode.Fail, Reason.FailDifferentFromConnectedDevice);
                        return new ConnectResponseData(StatusCode.Fail, Reason.FailDifferentFromConnectedDevice);
                    }
                default:
                    ConnectingDeviceId = request.DeviceId;
                    ConnectSecondScreen();
                    break;
            }

            return new ConnectResponseData(StatusCode.Success);
        }

        private IpcResponseData Disconnect()
        {
            Log.Write("(+)");

            var request = new DisconnectRequestData(CurrentRequestData);

            // Ends whatever projection is current; the resulting state reaches the companion app
            // through Current_Disconnected.
            ProjectionDevice.Current.Disconnect(false);

            return new DisconnectResponseData(StatusCode.Success);
        }

        private IpcResponseData ConnectDisconnectPre()
        {
            Log.Write("(+)");

            var request = new ConnectDisconnectRequestData(CurrentRequestData);
            // The target must be stored before Disconnect, so that Current_Disconnected finds it
            // and calls ConnectSecondScreen.
            ConnectingDeviceId = request.DeviceId;

            ProjectionDevice.Current.Disconnect(false);

            return new ConnectDisconnectResponseData(StatusCode.Success);
        }

        private IpcResponseData GetAppVersion()
        {
            Log.Write("(+)");

            var request = new GetAppVersionRequestData(CurrentRequestData);

            return new GetAppVersionResponseData(StatusCode.Success);
        }

        /// <summary>
        /// Creates the watcher and attaches Added only when none exists, but calls Start on every
        /// call, even if discovery is already running.
        /// </summary>
        public void StartMcfDiscovery()
        {
            Log.Write("(+)");
            lock (deviceWatcherLock)
            {
                if (mcfDeviceWatcher == null)
                {
                    mcfDeviceWatcher = McfDeviceWatcher.CreateWatcher();
                    mcfDeviceWatcher.Added += DeviceWatcher_Added;
                }

                mcfDeviceWatcher.Start();
            }
        }

        /// <summary>
        /// Detaches, stops and drops the watcher, so the next start creates a new one.
        /// SearchedDevices keeps the devices already found.
        /// </summary>
        public void StopMcfDiscovery()
        {
            Log.Write("(+)");
            lock (deviceWatcherLock)
            {
                if (mcfDeviceWatcher != null)
                {
                    mcfDeviceWatcher.Added -= DeviceWatcher_Added;
                    mcfDeviceWatcher.Stop();
                    mcfDeviceWatcher = null;
                }
            }
        }

        private void DeviceWatcher_Added(ISecondScreenDeviceWatcher sender, SecondScreenDevice args)
        {
            Log.Write("(+)");
            AddDevice(args);
        }

        private void AddDevice(SecondScreenDevice device)
        {
            lock (searchedDevicesLock)
            {
                // The check uses Contains on the stored ids, so a new id that is part of any
                // stored id is skipped as well; for example, with "abc-1" stored, "abc" is not
                // added.
                if(SearchedDevices.Any(x => x.DeviceId.Contains(device.Id)))
                {
                    return;
                }

                SearchedDevices.Add(new DeviceInfo(device.Id, DeviceType.TV, ConnectionState.Disconnected, device.Name));

                // Each newly found device pushes the whole list as an all-device-state
                // notification.
                var responseData = new AllDeviceStateResponseData(SearchedDevices, StatusCode.Success, Reason.None);
                var ipc = new IpcBase(IpcType.IPC_TYPE_REQUEST_GET_ALL_DEVICE_STATE, responseData.ToJson());

                OnActionChanged(ipc);
            }
        }

        private void OnDeviceStateActionChanged(DeviceInfo device, StatusCode statusCode, Reason reason)
        {
            var responseData = new DeviceStateResponseData(device, statusCode, reason);
            var ipc = new IpcBase(IpcType.IPC_TYPE_REQUEST_GET_DEVICE_STATE, responseData.ToJson());

            OnActionChanged(ipc);
        }

        /// <summary>
        /// Pushes a notification only while registered, and checks again on each push that the
        /// companion package is installed. The method is async void, so callers continue without
        /// waiting for the URI launch.
        /// </summary>
        private async void OnActionChanged(IpcBase ipc)
        {
            Log.Write("(+)");

            if (IsRegistered)
            {
                if (!IsNearbyDevicesInstalled())
                {
                    Deregister();
                    return;
                }

                Log.Write("IpcType = " + ipc.Type.ToString());

                var appId = AppServiceConstants.AppId;
                var ipcType = (int)ipc.Type;
                var ipcData = ipc.Data;

                // The IPC data is escaped, so an '&', '#' or '%' in the JSON text stays in ipc_data.
                var uriString = string.Format("quavilor-nearbydevices://md/notify?app_id={0}&ipc_type={1}&ipc_data={2}", appId, ipcType, Uri.EscapeDataString(ipcData));

                // The URI is masked before logging because it contains the full payload.
                Log.Write("uriString = " + Log.MaskString(uriString));

                await Launcher.LaunchUriAsync(new Uri(uriString));
            }
        }

        /// <summary>
        /// An exception from the package query is logged and counts as not installed, so
        /// OnActionChanged then deregisters.
        /// </summary>
        private bool IsNearbyDevicesInstalled()
        {
            Log.Write("(+)");
            bool isInstalled = false;
            try
            {
                var manager = new PackageManager();
                isInstalled = manager.FindPackagesForUser(string.Empty, NearbyDevicesPackageFamilyName).Any();

                Log.Write("isInstalled = " + isInstalled.ToString());
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }

            return isInstalled;
        }

        /// <summary>
        /// Precondition: ConnectingDeviceId is already set by Connect, ConnectDisconnectPre or
        /// Current_Disconnected. The target is marked Connecting first so that its name, when the
        /// device was discovered, can be passed to StartSecondScreen. The connection type is always
        /// Wifi here.
        /// </summary>
        public void ConnectSecondScreen()
        {
            Log.Write("(+)");
            var deviceInfo = UpdateConnectionState(ConnectingDeviceId, ConnectionState.Connecting);

            StartMcfDiscovery();

            Analytics.SecondScreenAnalytics.Log(new Analytics.Events.ConnectingDeviceEvent(Analytics.Events.ConnectingDeviceEventValue.Connect));

            ProjectionDevice.Current.StartSecondScreen(ConnectingDeviceId, deviceInfo.Name, (int)SecondScreenConnectionType.Wifi, false);
        }
    }
}
