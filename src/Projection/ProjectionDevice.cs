/*
 * Drives a second-screen projection session from device discovery through connection to teardown,
 * and is reached through the lazily created instance returned by Current. StartSecondScreen resets
 * the per-attempt state and branches on the connection type. It starts a 25-second failure timer,
 * sends connecting notices and starts watchers until the selected device is found.
 * StartMiracastConnection then pairs the device and calls ProjectionManager.StartProjectingAsync.
 * Display and network change events rescan the monitors, and FindConnectedDeviceAsync turns the
 * presence of a Miracast monitor into OnConnected or OnDisconnected. Timeouts and remote stop
 * replies go through OnProjectionFailed, and a non-null projectionFailureTimer marks an attempt
 * that is still in progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Data.Json;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFiDirect;
using Windows.Foundation;
using Windows.Management.Deployment;
using Windows.Media.Devices;
using Windows.Networking.Connectivity;
using Windows.System;
using Windows.System.Threading;
using Windows.UI.ViewManagement;
using Microsoft.Win32;
using Quavilor.SecondScreen.AppService;
using Quavilor.SecondScreen.Audio;
using Quavilor.SecondScreen.Data;
using Quavilor.SecondScreen.Device;
using Quavilor.SecondScreen.Device.Miracast;
using Quavilor.SecondScreen.Device.Mcf;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Display;
using Quavilor.SecondScreen.Message;
using Quavilor.SecondScreen.Network.WiFi;
using Quavilor.SecondScreen.Network.WiFiDirect;
using Quavilor.SecondScreen.MCF;
using Quavilor.SecondScreen.MCF.Message;
using Quavilor.SecondScreen.Settings;
using Quavilor.SecondScreen.Usb;
using ConnectedEvent = Quavilor.SecondScreen.Analytics.Events.ConnectedEvent;
using ConnectedEventValue = Quavilor.SecondScreen.Analytics.Events.ConnectedEventValue;
using DisconnectedEventValue = Quavilor.SecondScreen.Analytics.Events.DisconnectedEventValue;
using FailedToConnectStatusEvent = Quavilor.SecondScreen.Analytics.Events.FailedToConnectStatusEvent;
using FailedToConnectStatusEventValue = Quavilor.SecondScreen.Analytics.Events.FailedToConnectStatusEventValue;
using SecondScreenAnalytics = Quavilor.SecondScreen.Analytics.SecondScreenAnalytics;
using SecondScreenAppTips = Quavilor.SecondScreen.Tips.SecondScreenAppTips;
using IMessage = Quavilor.SecondScreen.MCF.Message.IMessage;

namespace Quavilor.SecondScreen.Projection
{
    public class ProjectionDevice
    {
        /// <summary>
        /// Process name without extension, looked up by IsMultiControlOn through
        /// Process.GetProcessesByName to tell whether the companion app is already running.
        /// </summary>
        private const string MultiControlProcessName = "QuavilorMultiControl";
        /// <summary>
        /// HRESULT compared with the HResult of an exception from StartProjectingAsync; this value
        /// is the only one that can trigger a retry. The literal is above int.MaxValue as an
        /// unsigned hex value, so the cast needs unchecked to compile as a constant.
        /// </summary>
        private const int UnspecifiedError = unchecked((int)0x80004005);

        /// <summary>
        /// Lazy&lt;T&gt; with a factory uses thread-safe initialization by default, so the first
        /// read of Current creates the single shared instance and every later read returns that
        /// same object.
        /// </summary>
        private static readonly Lazy<ProjectionDevice> current = new Lazy<ProjectionDevice>(() => new ProjectionDevice());
        /// <summary>
        /// Cache behind LocalDeviceId; an empty string means the id has not been computed yet, so
        /// the getter recomputes it on every read until a non-empty value comes back.
        /// </summary>
        private string localDeviceId = string.Empty;
        /// <summary>
        /// Devices reported by the watchers. AddDevice replaces the first entry whose Id contains
        /// the new Id before appending, so repeated reports of one device do not pile up.
        /// </summary>
        public List<SecondScreenDevice> SearchedDevices { get; private set; } = new List<SecondScreenDevice>();
        /// <summary>
        /// Three separate monitors: one for the device list, one for creating and stopping the
        /// watcher fields, and one for reading display settings.
        /// </summary>
        private object searchedDevicesLock = new object();
        private object deviceWatcherLock = new object();
        private object displaySettingsLock = new object();
        private ISecondScreenDeviceWatcher miracastDeviceWatcher;
        private ISecondScreenDeviceWatcher specificDeviceWatcher;
        private ISecondScreenDeviceWatcher mcfDeviceWatcher;
        private ISecondScreenDeviceWatcher specificMcfDeviceWatcher;
        /// <summary>
        /// Set once a start request has gone to the remote device, either in PrepareMcfConnection
        /// or in ProcessLocalPcConnection. The stop-intent senders return early while it is false
        /// and clear it, so each set flag yields at most one stop intent.
        /// </summary>
        private bool isMcfStartMessageSent = false;
        /// <summary>
        /// Allows one projecting retry per attempt: StartSecondScreen sets it, and
        /// StartProjectingAsync clears it when it schedules the retry.
        /// </summary>
        private bool isProjectingRetryRequired = false;
        /// <summary>
        /// Snapshot taken in PrepareMcfConnection. While true, the specific device watcher is not
        /// started immediately; Current_MessageSent starts it once the start intent has been sent,
        /// and then clears the flag.
        /// </summary>
        private bool isUsbConnectedDeviceCached = false;
        /// <summary>
        /// Non-null only while a connection attempt is running. Several handlers check it for null
        /// to ignore events that arrive after a success, a failure or a timeout.
        /// </summary>
        private ThreadPoolTimer projectionFailureTimer;
        private ThreadPoolTimer projectingRetryTimer;

        private UibcSettingsWatcher uibcSettingsWatcher;

        /// <summary>
        /// Default audio device captured before projection starts, so it can be restored once when
        /// the default render device changes; SetPreviousDefaultAudioDevice nulls it after use.
        /// </summary>
        private AudioDevice audioDevice;
        private SecondScreenDevice selectedDevice = null;
        /// <summary>
        /// Device paired during the current attempt. On failure UnpairPreviousPairedDevice unpairs
        /// it, and StartSecondScreen clears it so that only devices from the new attempt are
        /// unpaired.
        /// </summary>
        private DeviceInformation previousPairedDevice = null;
        /// <summary>
        /// Holds the 15-second timeout for the projecting call. CancelProjecting cancels it,
        /// disposes it and nulls it, so each StartProjectingAsync call works with a fresh source.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;
        /// <summary>
        /// DateTime.Now.Ticks captured when OnConnected sees a USB id. The value 0 means no USB
        /// connection has been seen, which makes the elapsed time huge and
        /// IsUsbConnectedDeviceCached return false.
        /// </summary>
        private long lastUsbConnectedTicks = 0;
        /// <summary>
        /// Set when the remote side replies "Canceled" or when CancelLocalPcConnection runs.
        /// StartProjectingAsync consumes it by resetting it and disconnecting, and
        /// StartSecondScreen also resets it.
        /// </summary>
        public bool IsCanceled { get; private set; } = false;
        public bool IsExclusiveRun { get; private set; } = false;

        public bool IsUsbConnected { get; private set; } = false;
        public string ConnectedMiracastDeviceId { get; private set; } = null;
        public string ConnectedUsbDeviceId { get; private set; } = null;
        public string SelectedMcfDeviceId { get; private set; } = null;
        public string SelectedP2PDeviceId { get; private set; } = null;

        public string SelectedDeviceName { get; private set; } = null;
        public string DeviceName { get; private set; } = null;

        /// <summary>
        /// Computed from the Wi-Fi Direct MAC address on first use. Because an empty result is not
        /// cached, a failed lookup is tried again on the next read.
        /// </summary>
        public string LocalDeviceId
        {
            get
            {
                if (string.IsNullOrEmpty(localDeviceId))
                {
                    localDeviceId = GetLocalDeviceId();
                }

                return localDeviceId;
            }
        }

        /// <summary>
        /// The Connected event hands subscribers the same CurrentDisplaySettings list object, while
        /// DesktopCallback receives a JSON serialization of that list.
        /// </summary>
        public delegate void ConnectedEventHandler(string id, SecondScreenConnectionType connectionType, List<DisplayMonitorInfo> displays);
        public delegate void ConnectingEventHandler(string id, SecondScreenConnectionType connectionType);
        public event ConnectedEventHandler Connected;
        public event ConnectingEventHandler Connecting;
        public event EventHandler<EventArgs> Disconnected;
        public event EventHandler<string> ProjectionFailed;

        public bool IsInAppConnection { get; private set; } = false;
        public bool IsSecondScreen { get; private set; } = false;
        public bool IsMobileHotspotOn { get; private set; } = false;

        /// <summary>
        /// Read from settings once, when the instance is created; later changes go through the
        /// setter. It gates the extra MCF watcher and the 500 ms wait before discovery.
        /// </summary>
        public bool SignedInStatus { get; set; } = SecondScreenSettings.SignedInStatus;

        public ISecondScreenDesktopCallback DesktopCallback { get; set; }

        public ConnectionState MultiControlState { get; set; }
        public ConnectionState SecondScreenState { get; set; }

        /// <summary>
        /// Replaced wholesale by FindConnectedDeviceAsync on each scan; the other members read
        /// whichever list was stored last.
        /// </summary>
        public List<DisplayMonitorInfo> CurrentDisplaySettings { get; set; } = new List<DisplayMonitorInfo>();

        /// <summary>
        /// Version reported by the remote package check. A value of 0 selects the older start and
        /// stop request form; any other value selects the newer one.
        /// </summary>
        public long NewSecondScreenVersion { get; private set; } = 0;

        public static ProjectionDevice Current
        {
            get { return current.Value; }
        }

        /// <summary>
        /// Declared async void, so the caller regains control at the first await. The event
        /// registrations are in place before the initial scan, and the hotspot and name lookups run
        /// only after the scan has finished.
        /// </summary>
        public async void Init()
        {
            SecondScreenSettings.LocalDeviceName = null;

            RegisterDisplaySettingsChangedEvent();
            RegisterNetworkStatusChangedEvent();
            // The initial scan may find a projection that is already running and call OnConnected
            // before any StartSecondScreen call, in which case selectedDevice is still null.
            await FindConnectedDeviceAsync();
            UpdateMobileHotspotState();
            LocalDeviceInformation.GetLocalDeviceName();
            // A discarded read that forces the MAC-based id to be computed and cached during
            // start-up instead of on first use.
            _ = LocalDeviceId;
        }

        private void RegisterDisplaySettingsChangedEvent()
        {
            // Remove to prevent from registering multiple times
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        private void RegisterNetworkStatusChangedEvent()
        {
            // Remove to prevent from registering multiple times
            NetworkInformation.NetworkStatusChanged -= NetworkInformation_NetworkStatusChanged;
            NetworkInformation.NetworkStatusChanged += NetworkInformation_NetworkStatusChanged;
        }

        private void DeregisterNetworkStatusChangedEvent()
        {
            NetworkInformation.NetworkStatusChanged -= NetworkInformation_NetworkStatusChanged;
        }

        /// <summary>
        /// Runs on every network change. It rescans the monitors, refreshes the hotspot state, and
        /// then drops a local-PC session whose Wi-Fi Direct link is no longer in use.
        /// </summary>
        internal async void NetworkInformation_NetworkStatusChanged(object sender)
        {
            Log.Write("(+)");

            await FindConnectedDeviceAsync();
            UpdateMobileHotspotState();

            // Disconnect the device if it is DeX PC but it is not connected
            if (selectedDevice?.ConnectionType == SecondScreenConnectionType.LocalPc &&
                SecondScreenState == ConnectionState.Connected &&
                !WiFiDirectInterface.GetWiFiDirectInterface().IsWiFiDirectInUse())
            {
                // A forced Disconnect only calls DisplayHelper.DisconnectDisplay; it skips the TCP
                // path and does not set the analytics disconnect status.
                await Disconnect(true);
            }
        }

        /// <summary>
        /// The monitor list is refreshed by FindConnectedDeviceAsync first, so
        /// OnDisplaySettingsChanged serializes the new list and RecoverLocalPcDisplayMode checks
        /// the new modes.
        /// </summary>
        internal async void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Log.Write("(+)");

            await FindConnectedDeviceAsync();
            OnDisplaySettingsChanged();
            RecoverLocalPcDisplayMode();
        }

        private void RecoverLocalPcDisplayMode()
        {
            Log.Write("(+)");

            // Recover display mode of local PC first monitor.
            // The display could recognize it's wrong when the DeX PC is disconnected.
            // So we need to change it to second screen only forcely.
            if (SecondScreenState != ConnectionState.Connected)
            {
                return;
            }

            if (selectedDevice == null)
            {
                return;
            }

            if (selectedDevice.ConnectionType != SecondScreenConnectionType.LocalPc)
            {
                return;
            }

            if (CurrentDisplaySettings == null)
            {
                return;
            }

            // Logs every monitor before the decision, so the state that led to a mode change can
            // be read from the log.
            foreach (var display in CurrentDisplaySettings)
            {
                Log.Write($"Number = {display.MonitorNumber}, Name = {display.MonitorName}, " +
                    $"DeviceType = {display.DeviceType}, Mode = {display.Mode}", 
                    "RecoverLocalPcDisplayMode");
            }

            // Only the first monitor in the list is checked. When it already reports
            // SecondScreenOnly, the method returns without switching the display mode again.
            var monitor = CurrentDisplaySettings.FirstOrDefault();
            if (monitor.Mode == DisplayMode.SecondScreenOnly)
            {
                return;
            }

            DisplayHelper.DisplaySecondScreenOnly();
        }

        /// <summary>
        /// Starts the general discovery watcher, created with CreateWatcher(true) and wired to all
        /// four handlers. Stopping the old watcher first keeps at most one instance in the field.
        /// </summary>
        public async void StartMiracastDeviceWatcher()
        {
            Log.Write("(+)");

            StopMiracastDeviceWatcher();

            // Wait refreshing miracast device list
            if (SignedInStatus && IsUsbConnectedDeviceCached())
            {
                // The 500 ms pause applies only when the user is signed in and a USB connection
                // was seen within the last two minutes.
                await Task.Delay(500);
            }

            // The lock keeps the field assignment and Start from interleaving with
            // StopMiracastDeviceWatcher, which takes the same lock.
            lock (deviceWatcherLock)
            {
                miracastDeviceWatcher = MiracastDeviceWatcher.CreateWatcher(true);
                miracastDeviceWatcher.Added += DeviceWatcher_Added;
                miracastDeviceWatcher.Removed += DeviceWatcher_Removed;
                miracastDeviceWatcher.Updated += DeviceWatcher_Updated;
                miracastDeviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
                miracastDeviceWatcher.Start();
            }
        }

        public void StopMiracastDeviceWatcher()
        {
            Log.Write("(+)");

            lock (deviceWatcherLock)
            {
                if (miracastDeviceWatcher != null)
                {
                    miracastDeviceWatcher.Stop();
                    miracastDeviceWatcher = null;
                }
            }
        }

        /// <summary>
        /// Records the device before notifying the desktop, so a callback that looks the device up
        /// finds it. The connection type is passed on as an int.
        /// </summary>
        internal void DeviceWatcher_Added(ISecondScreenDeviceWatcher sender, SecondScreenDevice args)
        {
            Log.Write("(+)");

            AddDevice(args);
            DesktopCallback?.OnDeviceAdded(args.Id, args.Name, (int)args.ConnectionType);
        }

        /// <summary>
        /// Monitor locks are re-entrant, so calling GetSecondScreenDevice, which takes
        /// searchedDevicesLock again, does not block inside this lock.
        /// </summary>
        private void AddDevice(SecondScreenDevice device)
        {
            lock (searchedDevicesLock)
            {
                var originalDevice = GetSecondScreenDevice(device.Id);
                if (originalDevice != null)
                {
                    SearchedDevices.Remove(originalDevice);
                }

                SearchedDevices.Add(device);
            }
        }

        /// <summary>
        /// Converts the watcher's Miracast-form id to the MCF form and compares it with the stored
        /// selection. An empty or null selection returns false without converting.
        /// </summary>
        private bool IsSelectedMcfDevice(string id)
        {
            Log.Write("(+)");

            if (string.IsNullOrEmpty(SelectedMcfDeviceId))
            {
                return false;
            }

            bool isSelected = SelectedMcfDeviceId == DeviceIdConverter.ConvertMiracastIdToMcfId(id);
            Log.Write("isSelected = " + isSelected);
            return isSelected;
        }

        /// <summary>
        /// Same check as IsSelectedMcfDevice, but on the P2P form of the id that
        /// Current_StartIntentReceived stores from the remote reply.
        /// </summary>
        private bool IsSelectedP2PDevice(string id)
        {
            Log.Write("(+)");

            if (string.IsNullOrEmpty(SelectedP2PDeviceId))
            {
                return false;
            }

            bool isSelected = SelectedP2PDeviceId == DeviceIdConverter.ConvertMiracastIdToP2PId(id);
            Log.Write("isSelected = " + isSelected);
            return isSelected;
        }

        /// <summary>
        /// Exact comparison with the id given to StartSecondScreen; returns false when there is no
        /// selection or its id is empty.
        /// </summary>
        private bool IsSelectedDevice(string id)
        {
            Log.Write("(+)");

            if (string.IsNullOrEmpty(selectedDevice?.Id))
            {
                return false;
            }

            bool isSelected = selectedDevice.Id == id;
            Log.Write("isSelected = " + isSelected);
            return isSelected;
        }

        /// <summary>
        /// The entry stays in SearchedDevices; only its name is looked up for the callback, which
        /// receives null as the name when no entry matches the removed id.
        /// </summary>
        internal void DeviceWatcher_Removed(ISecondScreenDeviceWatcher sender, SecondScreenDeviceUpdate args)
        {
            Log.Write("(+) Id = " + Log.MaskString(args.Id));

            lock (searchedDevicesLock)
            {
                var targetDevice = SearchedDevices.FirstOrDefault(x => x.Id == args.Id);
                DesktopCallback?.OnDeviceRemoved(args.Id, targetDevice?.Name, (int)args.Type);
            }
        }

        internal void DeviceWatcher_Updated(ISecondScreenDeviceWatcher sender, SecondScreenDeviceUpdate args)
        {
            DesktopCallback?.OnDeviceUpdated(args.Id, args.Name, (int)args.Type);
        }

        /// <summary>
        /// Forwards the enumeration result to the desktop as an int; the general and MCF watchers
        /// share this handler.
        /// </summary>
        internal void DeviceWatcher_EnumerationCompleted(ISecondScreenDeviceWatcher sender, SecondScreenDeviceResult result)
        {
            Log.Write("(+) result = " + result);
            DesktopCallback?.OnDeviceEnumerationCompleted((int)result);
        }

        /// <summary>
        /// Matching is by substring: the first stored device whose Id contains the given id is
        /// returned, so a short id can match a longer stored one. A null id makes string.Contains
        /// throw.
        /// </summary>
        private SecondScreenDevice GetSecondScreenDevice(string id)
        {
            Log.Write("(+) id = " + Log.MaskString(id));

            SecondScreenDevice device = null;
            lock (searchedDevicesLock)
            {
                device = SearchedDevices.FirstOrDefault(x => x.Id.Contains(id));
            }

            return device;
        }

        /// <summary>
        /// Public entry point for a new attempt. It fills in a missing name, resets the per-attempt
        /// flags, stores the new selection and branches on the type. Any exception is logged and
        /// not rethrown, so callers get no failure signal from this method.
        /// </summary>
        public void StartSecondScreen(string id, string name, int connectionType, bool isExclusiveRun)
        {
            try
            {
                Log.Write("ID : " + Log.MaskString(id) + ", Name : " + Log.MaskString(name));

                if (string.IsNullOrEmpty(name))
                {
                    var device = GetSecondScreenDevice(id);
                    if (device != null)
                    {
                        name = device.Name;
                    }
                }

                // RestartListen is async void and not awaited, so the TCP listener restarts
                // concurrently with the state changes that follow.
                RestartListen();

                SelectedDeviceName = name;
                SecondScreenState = ConnectionState.Connecting;
                IsExclusiveRun = isExclusiveRun;
                IsCanceled = false;
                isProjectingRetryRequired = true;
                previousPairedDevice = null;
                ScreenSaver.Current.IsPcLink = false;

                // Any int that is neither Mcf nor LocalPc takes the Miracast path, including
                // values outside the enum.
                var type = (SecondScreenConnectionType)connectionType;
                selectedDevice = new SecondScreenDevice(id, name, type);
                if (type == SecondScreenConnectionType.Mcf)
                {
                    PrepareMcfConnection(id);
                }
                else if (type == SecondScreenConnectionType.LocalPc)
                {
                    PrepareLocalPcConnection(id);
                }
                else
                {
                    PrepareMiracastConnection(id);
                }
            }
            catch (Exception e)
            {
                Log.Write(e.Message);
                Log.Write(e.StackTrace);
            }
        }

        /// <summary>
        /// The stop is awaited before the new listen starts, so the two calls on ScreenSaver never
        /// overlap.
        /// </summary>
        private async void RestartListen()
        {
            await ScreenSaver.Current.StopListenTcpAsync();
            await ScreenSaver.Current.ListenTcp();
        }

        /// <summary>
        /// The hotspot query runs on the thread pool and the caller does not wait for it. The
        /// callback fires only when the state differs from the stored value, so repeated calls with
        /// no change stay silent.
        /// </summary>
        private void UpdateMobileHotspotState()
        {
            Log.Write("(+)");

            Task.Run(() =>
            {
                bool state = MobileHotspot.IsMobileHotspotOn();
                if (IsMobileHotspotOn != state)
                {
                    IsMobileHotspotOn = state;
                    DesktopCallback?.OnMobileHotspotStateChanged(state);
                }
            });
        }

        /// <summary>
        /// Does anything only when no network is available. It sets the loopback flag before
        /// installing the driver, so OnConnected or OnProjectionFailed later removes the driver and
        /// clears the flag.
        /// </summary>
        internal async Task CheckNetworkAndInstallLoopbackDriver()
        {
            if(!NetworkInterface.GetIsNetworkAvailable())
            {
                SecondScreenSettings.IsLoopbackDriverInstalled = true;
                await SecondScreenService.Current.StartSecondScreenServiceAsync();
                SecondScreenService.Current.InstallLoopbackDriver();
            }
        }

        /// <summary>
        /// For MCF the given id is already an MCF id and is stored without conversion. Awaiting the
        /// check package lets the response handler go on to send the start intent. The flag is set
        /// only after the request has been sent.
        /// </summary>
        private async void PrepareMcfConnection(string id)
        {
            Log.Write("(+)");

            SelectedMcfDeviceId = id;

            // When an exclusive run meets an active MultiControl connection, the attempt ends with
            // no timer, watcher or callback, only the Disconnected state.
            if (IsExclusiveRun && IsMultiControlConnected())
            {
                SecondScreenState = ConnectionState.Disconnected;
                return;
            }

            StartProjectionFailureTimer();
            OnConnecting();

            // start connection request
            MultiControlMessage.SendConnectionState(ConnectionState.Connecting, SelectedMcfDeviceId);

            // get device list and discover miracast device
            SecondScreenAnalytics.FailedToConnectStatus = FailedToConnectStatusEventValue.Unknown;
            // Discovery is started only when McfManager is not already discovering, so an existing
            // discovery pass is not restarted.
            if (!McfManager.Current.IsDiscovering)
            {
                StartMcfDiscovery();
            }

            await SendCheckPackage(id);

            // If a USB connection was seen within two minutes, the watcher is deferred until
            // Current_MessageSent confirms the start intent was sent; otherwise it starts now.
            isUsbConnectedDeviceCached = IsUsbConnectedDeviceCached();
            if (!isUsbConnectedDeviceCached)
            {
                StartSpecificDeviceWatcher();
            }

            // Set this flag so that the stop intent is sent on a failure.
            isMcfStartMessageSent = true;
        }

        /// <summary>
        /// Elapsed time since the last USB connection; for example, a connection 90 seconds ago
        /// gives 1.5 minutes, which is under 2 and returns true, while a stored value of 0 gives a
        /// huge interval and returns false.
        /// </summary>
        private bool IsUsbConnectedDeviceCached()
        {
            var diff = new TimeSpan(DateTime.Now.Ticks - lastUsbConnectedTicks);
            Log.Write("Diff Minutes = " + diff.TotalMinutes);
            if (diff.TotalMinutes < 2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other paths there is no exclusive-run check. SelectedMcfDeviceId is not set
        /// here; ProcessLocalPcConnection assigns it before calling StartSecondScreen.
        /// </summary>
        private void PrepareLocalPcConnection(string id)
        {
            Log.Write("(+)");

            // To the PC supporting DeX mode, begin the check of MultiControl state late.
            ScreenSaver.Current.IsPcLink = true;

            StartProjectionFailureTimer();
            OnConnecting();

            // start connection request
            MultiControlMessage.SendLocalPcConnectionState(ConnectionState.Connecting, SelectedMcfDeviceId);

            // The result is also stored on ScreenSaver. The companion app is launched only when it
            // is installed and no process with its name is running.
            bool isInstalled = IsMultiControlInstalled();
            ScreenSaver.Current.IsMultiControlInstalled = isInstalled;

            if (isInstalled && !IsMultiControlOn())
            {
                LaunchMultiControl();
            }

            StartSpecificDeviceWatcher();
        }

        /// <summary>
        /// Derives the MCF id from the Miracast id, so the MultiControl messages and the optional
        /// MCF watcher address the same device.
        /// </summary>
        private void PrepareMiracastConnection(string id)
        {
            Log.Write("(+)");

            SelectedMcfDeviceId = DeviceIdConverter.ConvertMiracastIdToMcfId(id);

            if (IsExclusiveRun && IsMultiControlConnected())
            {
                SecondScreenState = ConnectionState.Disconnected;
                return;
            }

            StartProjectionFailureTimer();
            OnConnecting();

            // start connection request
            MultiControlMessage.SendConnectionState(ConnectionState.Connecting, SelectedMcfDeviceId);

            StartSpecificDeviceWatcher();

            // When signed in, an MCF watcher runs alongside the Miracast watcher; once it finds
            // the selected device it sends a check package, which can lead to a start intent.
            if (SignedInStatus)
            {
                // Start Mcf because it is available and non-mcf watcher is available
                StartSpecificMcfDeviceWatcher();
            }
        }

        /// <summary>
        /// Resets MultiControlState to None and sends a query. Only a Connected value that is
        /// present when SendConnectionState returns counts; a reply stored later is not seen here.
        /// </summary>
        private bool IsMultiControlConnected()
        {
            Log.Write("(+)");

            // get multicontrol connection state
            MultiControlState = ConnectionState.None;
            MultiControlMessage.SendConnectionState(ConnectionState.MultiControlMediaConnection, SelectedMcfDeviceId);
            Log.Write("MultiControlState = " + MultiControlState);
            if (MultiControlState == ConnectionState.Connected)
            {
                return true;
            }

            return false;
        }

        private bool IsMultiControlInstalled()
        {
            Log.Write("(+)");

            bool isInstalled = false;
            try
            {                
                var packageManager = new PackageManager();
                // An empty user security id asks PackageManager about the current user. Any
                // exception, for example a missing permission, leaves the result false.
                var packages = packageManager.FindPackagesForUser(string.Empty, "QUAVILORELECTRONICSCoLtd.MultiControl_wyx1vj98g3asy");
                isInstalled = packages.Any();
                Log.Write("isInstalled = " + isInstalled);
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }

            return isInstalled;
        }

        private bool IsMultiControlOn()
        {
            Log.Write("(+)");

            bool isMultiControlOn = false;
            try
            {
                // Any exception from the process query leaves the result false, the same as when
                // no process is found.
                isMultiControlOn = Process.GetProcessesByName(MultiControlProcessName).Any();
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
            Log.Write("isMultiControlOn = " + isMultiControlOn);

            return isMultiControlOn;
        }

        private async void LaunchMultiControl()
        {
            Log.Write("(+)");
            // The launch result is not checked; the URI embeds the current SelectedMcfDeviceId.
            await Launcher.LaunchUriAsync(new Uri($"sec-multicontrol:background-on-vst-{SelectedMcfDeviceId}"));
        }

        /// <summary>
        /// Creates a watcher with CreateWatcher(false) that has only Added and EnumerationCompleted
        /// handlers. Calling it again stops and replaces the previous instance, so one specific
        /// watcher exists at a time.
        /// </summary>
        private void StartSpecificDeviceWatcher()
        {
            Log.Write("(+)");

            StopSpecificDeviceWatcher();

            lock (deviceWatcherLock)
            {
                specificDeviceWatcher = MiracastDeviceWatcher.CreateWatcher(false);
                specificDeviceWatcher.Added += SpecificDeviceWatcher_Added;
                specificDeviceWatcher.EnumerationCompleted += SpecificDeviceWatcher_EnumerationCompleted;
                specificDeviceWatcher.Start();
            }

            Log.Write("(-)");
        }

        /// <summary>
        /// Every reported device is recorded. The connection starts only when the id matches the
        /// selection in its raw, MCF or P2P form. The watcher is stopped, which also detaches the
        /// handlers, before the await, so further reports cannot start a second connection.
        /// </summary>
        internal async void SpecificDeviceWatcher_Added(ISecondScreenDeviceWatcher sender, SecondScreenDevice args)
        {
            Log.Write("(+) Id = " + Log.MaskString(args.Id) + " Name = " + Log.MaskString(args.Name));

            AddDevice(args);

            if (IsSelectedMcfDevice(args.Id) || IsSelectedDevice(args.Id) || IsSelectedP2PDevice(args.Id))
            {
                StopSpecificDeviceWatcher();
                await StartMiracastConnection(args.Id);
            }
        }

        /// <summary>
        /// While the failure timer runs, the watcher restarts after each completed pass, so it
        /// keeps searching until OnConnected, OnProjectionFailed or the 25-second timeout clears
        /// the timer.
        /// </summary>
        internal void SpecificDeviceWatcher_EnumerationCompleted(ISecondScreenDeviceWatcher sender, SecondScreenDeviceResult args)
        {
            Log.Write("(+)");

            // keep to find the device until timeout
            if (projectionFailureTimer != null)
            {
                StartSpecificDeviceWatcher();
                return;
            }

            StopSpecificDeviceWatcher();
        }

        /// <summary>
        /// The handlers are detached before Stop, so no late events from the stopped watcher reach
        /// this class.
        /// </summary>
        private void StopSpecificDeviceWatcher()
        {
            Log.Write("(+)");

            lock (deviceWatcherLock)
            {
                if (specificDeviceWatcher != null)
                {
                    specificDeviceWatcher.Added -= SpecificDeviceWatcher_Added;
                    specificDeviceWatcher.EnumerationCompleted -= SpecificDeviceWatcher_EnumerationCompleted;
                    specificDeviceWatcher.Stop();
                    specificDeviceWatcher = null;
                }
            }
        }

        /// <summary>
        /// Watches for the one MCF id that is selected. There is no lock here, unlike the other
        /// watchers. Exceptions from creating or starting the watcher are logged and leave the
        /// field as it was assigned.
        /// </summary>
        private void StartSpecificMcfDeviceWatcher()
        {
            Log.Write("(+)");

            try
            {
                if (string.IsNullOrEmpty(SelectedMcfDeviceId))
                {
                    return;
                }

                specificMcfDeviceWatcher = McfSpecificDeviceWatcher.CreateWatcher(SelectedMcfDeviceId);
                specificMcfDeviceWatcher.Added += SpecificMcfDeviceWatcher_Added;
                specificMcfDeviceWatcher.Start();
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }

            Log.Write("(-)");
        }

        /// <summary>
        /// Requires an exact id match. Stopping first makes the check package go out once per
        /// watcher even if the device is reported again.
        /// </summary>
        private async void SpecificMcfDeviceWatcher_Added(ISecondScreenDeviceWatcher sender, SecondScreenDevice args)
        {
            Log.Write("(+) Id = " + Log.MaskString(args.Id) + " Name = " + Log.MaskString(args.Name));

            try
            {
                if (args.Id == SelectedMcfDeviceId)
                {
                    StopSpecificMcfDeviceWatcher();
                    await SendCheckPackage(args.Id);
                }
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        private void StopSpecificMcfDeviceWatcher()
        {
            Log.Write("(+)");

            try
            {
                if (specificMcfDeviceWatcher != null)
                {
                    specificMcfDeviceWatcher.Added -= SpecificMcfDeviceWatcher_Added;
                    specificMcfDeviceWatcher.Stop();
                    specificMcfDeviceWatcher = null;
                }
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        /// <summary>
        /// Marks the analytics status DeviceFound, resolves the device through the substring
        /// lookup, and records it as the last connected device in both id forms. It then picks the
        /// pairing path from the selected type. A missing device or missing DeviceInformation fails
        /// the attempt at once.
        /// </summary>
        private async Task StartMiracastConnection(string id)
        {
            Log.Write("(+)");

            SecondScreenAnalytics.FailedToConnectStatus = FailedToConnectStatusEventValue.DeviceFound;
            var device = GetSecondScreenDevice(id);
            if (device == null)
            {
                Log.Write("Failed to get the device information.");
                OnProjectionFailed();
                return;
            }
            else
            {
                Log.Write("Get Device Information Success - Device ID : " + Log.MaskString(device.Id));
            }

            // These settings are written before the DeviceInformation check, so they are updated
            // even when that check then fails the attempt.
            SecondScreenSettings.LastConnectedDeviceId = device.Id;
            SecondScreenSettings.LastConnectedMcfDeviceId = DeviceIdConverter.ConvertMiracastIdToMcfId(device.Id);
            if (device.DeviceInformation == null)
            {
                Log.Write("DeviceInformation is null.");
                OnProjectionFailed();
                return;
            }

            ConnectedMiracastDeviceId = device.Id;

            Log.Write("ConnectionType = " + selectedDevice?.ConnectionType);
            if (selectedDevice?.ConnectionType == SecondScreenConnectionType.LocalPc)
            {
                await StartProjectingLocalPc(device);
            }
            else
            {
                await StartProjectingMiracast(device);
            }
        }

        /// <summary>
        /// Restarts the 25-second window and enables UIBC in the background, since EnableUibc is
        /// async void. It unpairs and then pairs again to reset the device state.
        /// </summary>
        private async Task StartProjectingLocalPc(SecondScreenDevice device)
        {
            Log.Write("(+)");

            StartProjectionFailureTimer();
            EnableUibc(device.DeviceInformation.Id);

            // Disconnect(Unpair) to reset PC in status supporting Dex mode
            var unpairResult = await device.DeviceInformation.Pairing.UnpairAsync();
            Log.Write("unpairResult = " + unpairResult.Status);

            var status = await new WiFiDirectConnector().RequestPairDeviceAsync(device.DeviceInformation.Pairing);
            // After a fresh pairing it waits 6 seconds and projects only if the attempt is still
            // running and not yet connected; a timeout or an earlier success during the wait skips
            // projecting.
            if (status == DevicePairingResultStatus.Paired)
            {
                previousPairedDevice = device.DeviceInformation;
                await Task.Delay(TimeSpan.FromSeconds(6));
                if (projectionFailureTimer == null || SecondScreenState == ConnectionState.Connected)
                {
                    return;
                }

                await StartProjectingAsync(device.DeviceInformation);
                return;
            }

            // On Failed the device is recorded for unpairing and pairing is requested once more
            // without projecting. On AlreadyPaired it projects at once. Any other status does
            // nothing further, and the failure timer ends the attempt.
            if (status == DevicePairingResultStatus.Failed)
            {
                previousPairedDevice = device.DeviceInformation;
                await new WiFiDirectConnector().RequestPairDeviceAsync(device.DeviceInformation.Pairing);
            }
            else if (status == DevicePairingResultStatus.AlreadyPaired)
            {
                await StartProjectingAsync(device.DeviceInformation);
            }
        }

        /// <summary>
        /// Captures the default audio device before anything else so that a switch to the
        /// projection's audio can be reverted once.
        /// </summary>
        private async Task StartProjectingMiracast(SecondScreenDevice device)
        {
            Log.Write("(+)");

            RegisterDefaultAudioChangedEvent(device.DeviceInformation.Id);

            Log.Write("IsUsbSupported = " + device.IsUsbSupported);

            // The USB path runs only when USB is enabled in settings and the device supports it.
            // It may install the loopback driver when offline, opens USB, and projects without
            // Wi-Fi Direct pairing.
            if (SecondScreenSettings.IsUsbEnabled && device.IsUsbSupported)
            {
                await CheckNetworkAndInstallLoopbackDriver();

                await SecondScreenUsb.OpenUsb(device.Name, SelectedDeviceName);
                await StartProjectingAsync(device.DeviceInformation);
                return;
            }

            var status = await new WiFiDirectConnector().RequestPairDeviceAsync(device.DeviceInformation.Pairing);
            // Any status other than AlreadyPaired, failures included, records the device for
            // unpairing and waits 6 seconds, then returns if the attempt ended or connected
            // meanwhile.
            if (status != DevicePairingResultStatus.AlreadyPaired)
            {
                previousPairedDevice = device.DeviceInformation;

                await Task.Delay(TimeSpan.FromSeconds(6));

                if (projectionFailureTimer == null || SecondScreenState == ConnectionState.Connected)
                {
                    return;
                }
            }

            await StartProjectingAsync(device.DeviceInformation);
        }

        /// <summary>
        /// Only a Connected status returns quietly; any other status sets the analytics status to
        /// ConnectionFailed and fails the attempt with an empty reason.
        /// </summary>
        private async void ConnectWiFiDirect(DeviceInformation device)
        {
            var status = await new WiFiDirectConnector().ConnectWiFiDirectAsync(device);
            if (status == WiFiDirectConnectionStatus.Connected)
            {
                return;
            }

            SecondScreenAnalytics.FailedToConnectStatus = FailedToConnectStatusEventValue.ConnectionFailed;

            OnProjectionFailed();
        }

        /// <summary>
        /// Central teardown for a failed attempt, reached from the timeout on a thread-pool thread,
        /// from remote stop replies and from failed lookups. An empty reason means a timeout or a
        /// local failure, and only that case is logged to analytics.
        /// </summary>
        private async void OnProjectionFailed(string reason = "")
        {
            Log.Write("(+)");

            SecondScreenState = ConnectionState.Disconnected;
            // Detaching the start-intent handler first means a later stop reply from the remote
            // side cannot call this method again for the same attempt.
            McfManager.Current.StartIntentReceived -= Current_StartIntentReceived;
            if (SecondScreenSettings.IsLoopbackDriverInstalled)
            {
                SecondScreenSettings.IsLoopbackDriverInstalled = false;
                SecondScreenService.Current.RemoveLoopbackDriver();
            }
            // Stopping both specific watchers ends their search loops; the failure timer is also
            // stopped a few steps later, so EnumerationCompleted no longer restarts the watcher.
            StopSpecificDeviceWatcher();
            StopSpecificMcfDeviceWatcher();
            StopSecondScreenService();
            CancelProjecting();
            MultiControlState = ConnectionState.None;
            DeregisterDefaultAudioChangedEvent();
            StopProjectionFailureTimer();

            DesktopCallback?.OnProjectionFailed(reason);

            if (selectedDevice?.ConnectionType == SecondScreenConnectionType.LocalPc)
            {
                MultiControlMessage.SendLocalPcConnectionState(ConnectionState.Disconnected, SelectedMcfDeviceId);
                await SendLocalPcStopIntent(SelectedMcfDeviceId);
                
            }
            else
            {
                // When the status is still Unknown it is refined from McfManager.FailureReason;
                // for example, Unknown with DeviceNotFound becomes NotFound. Any other failure
                // reason leaves Unknown, which is still logged.
                if (string.IsNullOrEmpty(reason))
                {
                    if (SecondScreenAnalytics.FailedToConnectStatus == FailedToConnectStatusEventValue.Unknown)
                    {
                        if (McfManager.Current.FailureReason == McfFailureReason.DeviceNotFound)
                        {
                            SecondScreenAnalytics.FailedToConnectStatus = FailedToConnectStatusEventValue.NotFound;
                        }
                        else if (McfManager.Current.FailureReason == McfFailureReason.ServerNotConnected)
                        {
                            SecondScreenAnalytics.FailedToConnectStatus = FailedToConnectStatusEventValue.ServerNotConnected;
                        }
                    }
                    
                    SecondScreenAnalytics.Log(new FailedToConnectStatusEvent(SecondScreenAnalytics.FailedToConnectStatus));
                }
                
                MultiControlMessage.SendConnectionState(ConnectionState.Disconnected, SelectedMcfDeviceId);
                // The stop intent goes out only if a start request was sent in this attempt, and
                // it uses the same version rule as the start intent.
                await SendSecondScreenStopIntent(SelectedMcfDeviceId, NewSecondScreenVersion);
            }
            
            // UnpairPreviousPairedDevice reads previousPairedDevice before its first await, so it
            // captures the device before the selection is cleared below. The field itself is reset
            // only by StartSecondScreen.
            UnpairPreviousPairedDevice();
            selectedDevice = null;
            SelectedMcfDeviceId = string.Empty;
            SelectedP2PDeviceId = string.Empty;
            ProjectionFailed?.Invoke(this, reason);
        }

        /// <summary>
        /// AsTask with a token bounds the unpair at 10 seconds. A timeout surfaces as a
        /// cancellation exception, and it is logged like any other error.
        /// </summary>
        private async void UnpairPreviousPairedDevice()
        {
            try
            {
                if (previousPairedDevice == null)
                {
                    return;
                }

                Log.Write("Start unpairing...");

                using (var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                {
                    var unpairResult = await previousPairedDevice.Pairing.UnpairAsync().AsTask(cancellationTokenSource.Token);
                    Log.Write("Status = " + unpairResult.Status);
                }
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        /// <summary>
        /// Runs only for device ids that are not yet in DefaultSettingsSetDeviceIds, which
        /// OnConnected fills, so only the first connection to a device restores the audio default.
        /// The -= before += keeps a single subscription.
        /// </summary>
        private async void RegisterDefaultAudioChangedEvent(string id)
        {
            try
            {
                if (!SecondScreenSettings.DefaultSettingsSetDeviceIds.Any(x => x == id))
                {
                    Log.Write("GetDefaultAudioDevice");
                    audioDevice = await AudioManager.Current.GetDefaultAudioDevice();
                    MediaDevice.DefaultAudioRenderDeviceChanged -= MediaDevice_DefaultAudioRenderDeviceChanged;
                    MediaDevice.DefaultAudioRenderDeviceChanged += MediaDevice_DefaultAudioRenderDeviceChanged;
                }
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        private void DeregisterDefaultAudioChangedEvent()
        {
            MediaDevice.DefaultAudioRenderDeviceChanged -= MediaDevice_DefaultAudioRenderDeviceChanged;
        }

        /// <summary>
        /// The work moves to the thread pool. Detaching first makes only the first default-device
        /// change trigger a restore.
        /// </summary>
        internal void MediaDevice_DefaultAudioRenderDeviceChanged(object sender, DefaultAudioRenderDeviceChangedEventArgs args)
        {
            Log.Write("(+)");

            Task.Run(() =>
            {
                Log.Write("Id = " + args?.Id);
                DeregisterDefaultAudioChangedEvent();
                SetPreviousDefaultAudioDevice();
            });
        }

        /// <summary>
        /// Restores the saved device once and then drops it, so later calls do nothing until a new
        /// device is captured.
        /// </summary>
        private void SetPreviousDefaultAudioDevice()
        {
            Log.Write("(+)");

            if (audioDevice == null)
            {
                return;
            }

            AudioManager.Current.SetDefaultAudioDevice(audioDevice);
            audioDevice = null;
        }

        /// <summary>
        /// Any earlier token is cancelled before a 15-second one is created. Any exception is
        /// reduced to its HResult, which is 0 on success, and the token is cleaned up on both
        /// outcomes.
        /// </summary>
        private async Task StartProjectingAsync(DeviceInformation device)
        {
            Log.Write("(+)");

            if (device == null)
            {
                throw new ArgumentNullException("device is null.");
            }

            int hResult = 0;
            try
            {
                CancelProjecting();
                cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                await ProjectionManager.StartProjectingAsync(0, 0, device).AsTask(cancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                hResult = e.HResult;
                Log.Write("HResult = " + e.HResult.ToString("X") + ", Exception : " + e.Message);
            }

            CancelProjecting();

            // Retries only when the HResult equals UnspecifiedError, the attempt is still running
            // and no retry has happened yet. For example, the first such failure clears the flag
            // and restarts the watcher after 2 seconds; a second such failure leaves the outcome
            // to the timeout.
            if (hResult == UnspecifiedError && projectionFailureTimer != null && isProjectingRetryRequired)
            {
                isProjectingRetryRequired = false;
                previousPairedDevice = device;
                StartProjectingRetryTimer();
            }

            // A cancel reply that arrived while projecting is handled here: the flag is reset and
            // the session is disconnected without force, which records DisconnectClicked.
            if (IsCanceled)
            {
                IsCanceled = false;
                await Disconnect(false);
            }

            Log.Write("(-)");
        }

        /// <summary>
        /// After the first call the field is null, so repeated calls do nothing. Exceptions from
        /// Cancel or Dispose are logged and swallowed.
        /// </summary>
        private void CancelProjecting()
        {
            Log.Write("(+)");

            try
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                    Log.Write("Canceled");
                }
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        /// <summary>
        /// Runs once per device id. The id is stored only when Change16to10Ratio reports success,
        /// so a failed change is tried again on the next connection.
        /// </summary>
        private void ChangeDisplayResolution(string id)
        {
            Log.Write("(+)");

            if (SecondScreenSettings.ConnectedDeviceIds.Contains(id))
            {
                return;
            }

            if (DisplayHelper.Change16to10Ratio())
            {
                SecondScreenSettings.SetConnectedDeviceId(id);
            }
        }

        /// <summary>
        /// Works as an edge detector: a Miracast monitor while not Connected calls OnConnected, and
        /// no Miracast monitor while Connected calls OnDisconnected; the other two combinations
        /// change nothing. Exceptions are logged and swallowed.
        /// </summary>
        private async Task FindConnectedDeviceAsync()
        {
            Log.Write("(+)");

            try
            {
                CurrentDisplaySettings = GetDisplaySettings();
                if (CurrentDisplaySettings.Any(x => x.IsMiracast))
                {
                    if (SecondScreenState != ConnectionState.Connected)
                    {
                        await OnConnected();
                    }
                }
                else if (SecondScreenState == ConnectionState.Connected)
                {
                    OnDisconnected();
                }
            }
            catch (Exception e)
            {
                Log.Write(e.Message);
                Log.Write(e.StackTrace);
            }
        }

        /// <summary>
        /// Used when a local-PC session disconnects. It finds the device by substring match on
        /// ConnectedMiracastDeviceId and returns quietly if the device or its DeviceInformation is
        /// missing.
        /// </summary>
        private async void UnpairDevice()
        {
            Log.Write("(+) ConnectedMiracastDeviceId = " + Log.MaskString(ConnectedMiracastDeviceId));
            if (!string.IsNullOrEmpty(ConnectedMiracastDeviceId))
            {
                var device = GetSecondScreenDevice(ConnectedMiracastDeviceId);
                if (device == null)
                {
                    Log.Write("device is null.");
                    return;
                }

                if (device.DeviceInformation == null)
                {
                    Log.Write("DeviceInformation is null.");
                    return;
                }

                var unpairResult = await device.DeviceInformation.Pairing.UnpairAsync();
                Log.Write("Status = " + unpairResult.Status);
            }
        }

        /// <summary>
        /// A null selectedDevice means the connection was not started from this app. The counter is
        /// capped at 2: 0 becomes 1, 1 becomes 2, and 2 stays 2.
        /// </summary>
        private void HandleConnectedTips()
        {
            Log.Write("(+)");

            if (selectedDevice == null)
            {
                IsInAppConnection = false;
                return;
            }

            IsInAppConnection = true;
            int count = SecondScreenSettings.ConnectionWithoutQuavilorAccountCount;
            Log.Write("count = " + count);
            if (count < 2)
            {
                SecondScreenSettings.ConnectionWithoutQuavilorAccountCount = ++count;
            }
        }

        /// <summary>
        /// Tips are shown only for connections not started in the app and with a second-screen
        /// monitor. They also require the tips to call for showing and the local machine check to
        /// pass; the checks run in that order and return early.
        /// </summary>
        private void HandleDisconnectedTips()
        {
            Log.Write("(+) IsInAppConnection = " + IsInAppConnection);

            // To prevent from showing the connection tips duplicately
            // (ex. Two independent machines process OnDisconnected tips)
            if (IsInAppConnection)
            {
                return;
            }

            Log.Write("IsSecondScreen = " + IsSecondScreen);
            if (!IsSecondScreen)
            {
                return;
            }

            var tips = new SecondScreenAppTips();
            if (!tips.IsShowRequired())
            {
                return;
            }

            if (!LocalDeviceInformation.IsQuavilorComputer())
            {
                return;
            }

            tips.Show();
        }

        /// <summary>
        /// Any existing watcher is torn down first, so only one is registered. It watches the USB
        /// id when USB is connected and the Miracast id otherwise, polling every intervalSecond
        /// seconds.
        /// </summary>
        public void RegisterUibcSettingWatcher(int intervalSecond)
        {
            Log.Write("(+)");

            if (uibcSettingsWatcher != null)
            {
                DeregisterUibcSettingWatcher();
            }

            var deviceId = IsUsbConnected ? ConnectedUsbDeviceId : ConnectedMiracastDeviceId;
            uibcSettingsWatcher = UibcSettingsWatcher.Create(deviceId, TimeSpan.FromSeconds(intervalSecond));
            uibcSettingsWatcher.UibcSettingsChanged += UibcSettingsWatcher_UibcSettingsChanged;
            uibcSettingsWatcher.StartWatcher();
        }

        /// <summary>
        /// Safe to call repeatedly: with no watcher it returns at once.
        /// </summary>
        public void DeregisterUibcSettingWatcher()
        {
            Log.Write("(+)");

            if (uibcSettingsWatcher == null)
            {
                return;
            }

            uibcSettingsWatcher.UibcSettingsChanged -= UibcSettingsWatcher_UibcSettingsChanged;
            uibcSettingsWatcher.StopWatcher();
            uibcSettingsWatcher = null;
        }

        private void UibcSettingsWatcher_UibcSettingsChanged(object sender, bool isUibcEnabled)
        {
            Log.Write("(+)");
            DesktopCallback?.OnUibcSettingsChanged(isUibcEnabled);
        }

        /// <summary>
        /// Marks the session connected and identifies the remote device, then stops the attempt's
        /// timer and watchers. It names the second-screen monitor, sends the connected notices, and
        /// starts or stops the service depending on whether a second screen is present.
        /// </summary>
        public async Task OnConnected()
        {
            Log.Write("(+)");

            SecondScreenState = ConnectionState.Connected;
            // Detaching here stops late stop replies from failing a connection that is now
            // established.
            McfManager.Current.StartIntentReceived -= Current_StartIntentReceived;

            // The id type is read from substrings: "WiFiDirect" updates the Miracast id, and
            // "AspInfra" marks a USB connection and stamps the time that
            // IsUsbConnectedDeviceCached measures. The two checks are independent.
            string miracastId = await RemoteDeviceInformation.GetRemoteDeviceId();
            if (miracastId.Contains("WiFiDirect"))
            {
                ConnectedMiracastDeviceId = miracastId;
            }

            if (miracastId.Contains("AspInfra"))
            {
                lastUsbConnectedTicks = DateTime.Now.Ticks;
                ConnectedUsbDeviceId = miracastId;
                IsUsbConnected = true;
            }

            HandleConnectedTips();

            Analytics.SecondScreenAnalytics.DisconnectStatus = DisconnectedEventValue.ConnectionEstablished;

            Log.Write($"ConnectionType : {selectedDevice?.ConnectionType}");
            if (selectedDevice?.ConnectionType == SecondScreenConnectionType.LocalPc)
            {
                DisplayHelper.DisplaySecondScreenOnly();
            }

            // Clearing the failure timer marks the attempt as finished, which ends the watcher
            // restart loop and makes the pending pairing and package handlers return early.
            StopProjectionFailureTimer();
            StopSpecificDeviceWatcher();
            StopSpecificMcfDeviceWatcher();

            // Fills in the MCF id for connections that were not started here, for example ones
            // found by the initial scan.
            if (string.IsNullOrEmpty(SelectedMcfDeviceId))
            {
                SelectedMcfDeviceId = DeviceIdConverter.ConvertMiracastIdToMcfId(ConnectedMiracastDeviceId);
            }

            DeviceName = await RemoteDeviceInformation.GetRemoteDeviceName();
            // Only the first second-screen monitor gets the remote name, and the connected
            // analytics event is logged only when such a monitor exists.
            var display = CurrentDisplaySettings.FirstOrDefault(x => x.IsSecondScreen);
            if (display != null)
            {
                display.MonitorName = DeviceName;
                SecondScreenAnalytics.Log(new ConnectedEvent(IsUsbConnected ? ConnectedEventValue.Usb : ConnectedEventValue.Miracast));
            }
            // After a successful connection, later audio default changes are no longer reverted.
            DeregisterDefaultAudioChangedEvent();

            // The state is checked again because the awaits above give OnDisconnected or
            // OnProjectionFailed a chance to change it.
            if (SecondScreenState == ConnectionState.Connected)
            {
                UpdateConnected();

                if (SecondScreenSettings.IsRotationEnabled)
                {
                    ScreenSaver.Current.NotifyRotationDegree(ScreenSaver.Current.CurrentDisplayOrientation);
                    ScreenSaver.Current.RotateDisplay();
                }

                IsSecondScreen = IsSecondScreenConnected();
                if (selectedDevice?.ConnectionType == SecondScreenConnectionType.LocalPc)
                {
                    MultiControlMessage.SendLocalPcConnectionState(ConnectionState.Connected, SelectedMcfDeviceId);
                }
                else
                {
                    MultiControlMessage.SendConnectionState(ConnectionState.Connected, SelectedMcfDeviceId);
                }

                // Recording the id makes RegisterDefaultAudioChangedEvent skip the audio capture
                // on later connections to the same device.
                SecondScreenSettings.SetDefaultSettingsSetDeviceId(ConnectedMiracastDeviceId);

                if (IsSecondScreen)
                {
                    ChangeDisplayResolution(ConnectedMiracastDeviceId);
                    StartSecondScreenService();
                }
                else
                {
                    StopSecondScreenService();
                }

                // Any loopback driver installed for an offline USB connection is removed once the
                // connection is up.
                if (SecondScreenSettings.IsLoopbackDriverInstalled)
                {
                    SecondScreenSettings.IsLoopbackDriverInstalled = false;
                    SecondScreenService.Current.RemoveLoopbackDriver();
                }
            }
        }

        /// <summary>
        /// When no selection exists, the connection is reported as Miracast under
        /// ConnectedMiracastDeviceId; otherwise the selected id and type are reported. Both the
        /// desktop callback and the Connected event fire in each case.
        /// </summary>
        public void UpdateConnected()
        {
            if (selectedDevice == null)
            {
                string id = ConnectedMiracastDeviceId;
                SecondScreenConnectionType type = SecondScreenConnectionType.Miracast;
                DesktopCallback?.OnConnected(id, DeviceName, (int)type, JsonDataSerializer.Serialize(CurrentDisplaySettings), IsUsbConnected);
                Connected?.Invoke(id, type, CurrentDisplaySettings);
            }
            else
            {
                string id = selectedDevice.Id;
                SecondScreenConnectionType type = selectedDevice.ConnectionType;
                DesktopCallback?.OnConnected(id, DeviceName, (int)type, JsonDataSerializer.Serialize(CurrentDisplaySettings), IsUsbConnected);
                Connected?.Invoke(id, type, CurrentDisplaySettings);
            }
        }

        /// <summary>
        /// Marks the session disconnected, handles tips and notifies the desktop. It sends the
        /// matching MultiControl notice and stops the service and UIBC watcher. It logs the
        /// disconnect status, unpairs local-PC devices and then clears the selection.
        /// </summary>
        private void OnDisconnected()
        {
            Log.Write("(+)");

            SecondScreenState = ConnectionState.Disconnected;
            HandleDisconnectedTips();
            DesktopCallback?.OnDisconnected();

            if (selectedDevice?.ConnectionType == SecondScreenConnectionType.LocalPc)
            {
                MultiControlMessage.SendLocalPcConnectionState(ConnectionState.Disconnected, SelectedMcfDeviceId);
            }
            else
            {
                MultiControlMessage.SendConnectionState(ConnectionState.Disconnected, SelectedMcfDeviceId);
            }

            StopSecondScreenService();
            DeregisterUibcSettingWatcher();
            SecondScreenAnalytics.Log(new Analytics.Events.DisconnectedEvent(SecondScreenAnalytics.DisconnectStatus));
            
            // Because using WiFi Direct invitation may enable the device group,
            // Remove device infomation to enable the device group
            if (selectedDevice?.ConnectionType == SecondScreenConnectionType.LocalPc)
            {
                // The connection type is read before selectedDevice is cleared below. UnpairDevice
                // is async void, so the unpair runs on after this method returns.
                UnpairDevice();
            }
            
            selectedDevice = null;
            SelectedMcfDeviceId = string.Empty;
            SelectedP2PDeviceId = string.Empty;
            // Only the USB flag is cleared; ConnectedUsbDeviceId and ConnectedMiracastDeviceId
            // keep their last values.
            IsUsbConnected = false;
            Disconnected?.Invoke(this, new EventArgs());
        }

        public void UpdateConnecting()
        {
            OnConnecting();
        }

        /// <summary>
        /// Does nothing without a selection. The desktop receives the selected device's own id,
        /// while the Connecting event receives SelectedMcfDeviceId.
        /// </summary>
        private void OnConnecting()
        {
            Log.Write("(+)");

            if (selectedDevice == null)
            {
                return;
            }

            DesktopCallback?.OnConnecting(selectedDevice.Id, selectedDevice.Name, (int)selectedDevice.ConnectionType);
            Connecting?.Invoke(SelectedMcfDeviceId, selectedDevice.ConnectionType);
        }

        /// <summary>
        /// A null display list counts as no second screen.
        /// </summary>
        public bool IsSecondScreenConnected()
        {
            Log.Write("(+)");

            bool isSecondScreenConnected = false;

            if (CurrentDisplaySettings == null)
            {
                return false;
            }

            isSecondScreenConnected = CurrentDisplaySettings.Any(x => x.IsSecondScreen);
            Log.Write("isSecondScreenConnected = " + isSecondScreenConnected);

            return isSecondScreenConnected;
        }

        /// <summary>
        /// The watcher is created once and reused: later calls only call Start again on the
        /// existing instance.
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
                    mcfDeviceWatcher.Removed += DeviceWatcher_Removed;
                    mcfDeviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
                }

                mcfDeviceWatcher.Start();
            }
        }

        /// <summary>
        /// Detaches the handlers before stopping, and nulls the field so the next StartMcfDiscovery
        /// creates a fresh watcher.
        /// </summary>
        public void StopMcfDiscovery()
        {
            Log.Write("(+)");

            lock (deviceWatcherLock)
            {
                if (mcfDeviceWatcher != null)
                {
                    mcfDeviceWatcher.Added -= DeviceWatcher_Added;
                    mcfDeviceWatcher.Removed -= DeviceWatcher_Removed;
                    mcfDeviceWatcher.EnumerationCompleted -= DeviceWatcher_EnumerationCompleted;
                    mcfDeviceWatcher.Stop();
                    mcfDeviceWatcher = null;
                }
            }
        }

        /// <summary>
        /// The -= then += keeps a single subscription, so one response cannot trigger two start
        /// intents.
        /// </summary>
        private async Task SendCheckPackage(string id)
        {
            Log.Write("(+)");

            McfManager.Current.CheckPackageResponseReceived -= Current_CheckPackageResponseReceived;
            McfManager.Current.CheckPackageResponseReceived += Current_CheckPackageResponseReceived;

            await McfManager.Current.SendSimpleMessage(id, new CheckPackageRequest("com.quavilor.android.secondscreen"));
        }

        /// <summary>
        /// Handles only the first response, because it detaches itself. It ignores responses that
        /// arrive after the attempt ended or connected, or that lack a device or package data, and
        /// passes the reported version on.
        /// </summary>
        private async void Current_CheckPackageResponseReceived(object sender, CheckPackageResponseReceivedEventArgs message)
        {
            Log.Write("(+)");

            McfManager.Current.CheckPackageResponseReceived -= Current_CheckPackageResponseReceived;

            if (projectionFailureTimer == null || SecondScreenState == ConnectionState.Connected)
            {
                return;
            }

            if (message == null || message.Device == null || message.PackageResponse == null)
            {
                return;
            }

            await SendSecondScreenStartIntent(message.Device.DeviceId, message.PackageResponse.Version);
        }

        /// <summary>
        /// Stores the version for the later stop intent and subscribes the MessageSent and
        /// StartIntentReceived handlers once each. A version of 0 sends the older request form.
        /// </summary>
        private async Task SendSecondScreenStartIntent(string id, long version)
        {
            Log.Write("(+)");

            NewSecondScreenVersion = version;
            McfManager.Current.MessageSent -= Current_MessageSent;
            McfManager.Current.MessageSent += Current_MessageSent;
            McfManager.Current.StartIntentReceived -= Current_StartIntentReceived;
            McfManager.Current.StartIntentReceived += Current_StartIntentReceived;

            // The extra data carries the local id, the local name, the "start" action and whether
            // USB is enabled.
            var extraData = McfManager.Current.CreateExtraDataUsb(LocalDeviceId, LocalDeviceInformation.GetLocalDeviceName(), "start", SecondScreenSettings.IsUsbEnabled).ToString();
            StartIntentRequest request;
            if (version == 0)
            {
                request = StartIntentRequest.CreateSecondScreenRequest(extraData);
            }
            else
            {
                request = StartIntentRequest.CreateNewSecondScreenRequest(extraData);
            }

            await McfManager.Current.SendSimpleMessage(id, request);
        }

        /// <summary>
        /// One-shot handler: detaching itself first means only the first sent message starts the
        /// deferred watcher.
        /// </summary>
        private void Current_MessageSent(object sender, MessageSentEventArgs e)
        {
            McfManager.Current.MessageSent -= Current_MessageSent;

            // When the sender doesn't sent the intent rapidly,
            // the receiver's UsbManager is not ready to be used.
            if (isUsbConnectedDeviceCached)
            {
                StartSpecificDeviceWatcher();
                isUsbConnectedDeviceCached = false;
            }
        }

        private void Current_StartIntentReceived(object sender, StartIntentReceivedEventArgs e)
        {
            Log.Write("(+)");

            if (e?.Request == null)
            {
                return;
            }

            Log.Write("GetExtraDataReason");
            var extraData = e.Request.GetExtraDataReason();
            if (extraData == null)
            {
                return;
            }

            Log.Write("Type = " + extraData.Type);

            if (extraData.Type != "startResponse" && extraData.Type != "stop")
            {
                return;
            }

            Log.Write("Set SelectedP2PDeviceId");
            // Stored before the reason checks, so even a successful reply lets IsSelectedP2PDevice
            // match the device when a watcher reports it.
            SelectedP2PDeviceId = extraData.DeviceId;
            if (string.IsNullOrEmpty(extraData.Reason))
            {
                return;
            }

            if (extraData.Reason == "TODO")
            {
                return;
            }

            if (extraData.Reason == "Success")
            {
                return;
            }

            // "Canceled" also falls through to OnProjectionFailed, and the flag stays set for
            // StartProjectingAsync to consume.
            if (extraData.Reason == "Canceled")
            {
                IsCanceled = true;
            }

            if (extraData.Reason == "SecondScreenInUse" && ScreenSaver.Current.IsTcpConnected)
            {
                return;
            }

            OnProjectionFailed(extraData.Reason);
        }

        /// <summary>
        /// Clearing the flag before sending means the stop intent goes out at most once, even if
        /// teardown runs twice.
        /// </summary>
        private async Task SendSecondScreenStopIntent(string id, long version)
        {
            Log.Write("(+) isMcfStartMessageSent = " + isMcfStartMessageSent);
            if (!isMcfStartMessageSent)
            {
                return;
            }

            isMcfStartMessageSent = false;

            var extraData = McfManager.Current.CreateExtraData(LocalDeviceId, LocalDeviceInformation.GetLocalDeviceName(), "stop").ToString();
            StartIntentRequest request;

            if (version == 0)
            {
                request = StartIntentRequest.CreateSecondScreenRequest(extraData);
            }
            else
            {
                request = StartIntentRequest.CreateNewSecondScreenRequest(extraData);
            }

            await McfManager.Current.SendSimpleMessage(id, request);
        }

        /// <summary>
        /// The local-PC variant always uses the local-PC request form and takes no version.
        /// </summary>
        private async Task SendLocalPcStopIntent(string id)
        {
            Log.Write("(+) isMcfStartMessageSent = " + isMcfStartMessageSent);
            if (!isMcfStartMessageSent)
            {
                return;
            }

            isMcfStartMessageSent = false;

            var extraData = McfManager.Current.CreateExtraData(LocalDeviceId, LocalDeviceInformation.GetLocalDeviceName(), "stop").ToString();
            await McfManager.Current.SendSimpleMessage(id, StartIntentRequest.CreateLocalPcRequest(extraData));
        }

        /// <summary>
        /// The id is derived from the Wi-Fi Direct MAC address through DeviceIdConverter, so it
        /// stays the same across runs on the same adapter.
        /// </summary>
        private string GetLocalDeviceId()
        {
            Log.Write("(+)");

            string wifiDirectId = WiFiDirectInterface.GetWiFiDirectInterface().GetWiFiDirectMacAddress();
            return DeviceIdConverter.GetMacAddressHashCodeId(wifiDirectId);
        }

        /// <summary>
        /// Calling it again replaces any running timer, restarting the 25-second window. When it
        /// fires, OnProjectionFailed runs on a thread-pool thread with an empty reason, which takes
        /// the analytics path.
        /// </summary>
        private void StartProjectionFailureTimer()
        {
            Log.Write("(+)");

            StopProjectionFailureTimer();

            projectionFailureTimer = ThreadPoolTimer.CreateTimer(timer =>
            {
                Log.Write("Time out");
                OnProjectionFailed();
            },
                TimeSpan.FromSeconds(25));
        }

        private void StopProjectionFailureTimer()
        {
            Log.Write("(+)");

            if (projectionFailureTimer != null)
            {
                projectionFailureTimer.Cancel();
                projectionFailureTimer = null;
            }
        }

        /// <summary>
        /// Calling it again replaces a pending retry. After 2 seconds it restarts the specific
        /// watcher, which calls StartMiracastConnection again when the device is reported.
        /// </summary>
        private void StartProjectingRetryTimer()
        {
            Log.Write("(+)");

            StopProjectingRetryTimer();

            projectingRetryTimer = ThreadPoolTimer.CreateTimer(timer =>
            {
                Log.Write("Retry");
                StartSpecificDeviceWatcher();
            },
                TimeSpan.FromSeconds(2));
        }

        private void StopProjectingRetryTimer()
        {
            Log.Write("(+)");
            if (projectingRetryTimer == null)
            {
                return;
            }

            projectingRetryTimer.Cancel();
            projectingRetryTimer = null;
        }

        /// <summary>
        /// Serializes the list that is currently stored; it does not rescan, so callers refresh
        /// CurrentDisplaySettings first.
        /// </summary>
        public void OnDisplaySettingsChanged()
        {
            Log.Write("(+)");
            DesktopCallback?.OnDisplaySettingsChanged(JsonDataSerializer.Serialize(CurrentDisplaySettings));
        }

        /// <summary>
        /// Builds a fresh list under the display lock. Second-screen monitors get the remote name
        /// and update the last-connected ids and the screen orientation; every other monitor gets
        /// the local name.
        /// </summary>
        public List<DisplayMonitorInfo> GetDisplaySettings()
        {
            Log.Write("(+)");

            lock (displaySettingsLock)
            {
                var infoList = DisplayHelper.GetDisplayMonitorSettings();

                foreach (var info in infoList)
                {
                    if (info.IsSecondScreen)
                    {
                        // On the scan that triggers OnConnected, these values still hold the
                        // previous connection's ids and name; OnConnected renames the monitor
                        // afterwards.
                        SecondScreenSettings.LastConnectedDeviceId = ConnectedMiracastDeviceId;
                        SecondScreenSettings.LastConnectedMcfDeviceId = DeviceIdConverter.ConvertMiracastIdToMcfId(ConnectedMiracastDeviceId);
                        info.MonitorName = DeviceName;
                        ScreenSaver.Current.CurrentDisplayOrientation = info.Orientation;
                    }
                    else
                    {
                        info.MonitorName = LocalDeviceInformation.GetLocalDeviceName();
                    }
                }

                return infoList;
            }
        }

        /// <summary>
        /// Asks the service directly, using the USB id when USB is connected and the Miracast id
        /// otherwise.
        /// </summary>
        public void UpdateUibcSettings()
        {
            var deviceId = IsUsbConnected ? ConnectedUsbDeviceId : ConnectedMiracastDeviceId;
            DesktopCallback?.OnUibcSettingsChanged(SecondScreenService.Current.IsUibcEnabled(deviceId));
        }

        public void UpdateLocalBluetoothLmpVersion()
        {
            SecondScreenSettings.LocalBluetoothLmpVersion = LocalDeviceInformation.GetLocalBluetoothLmpVersion();
        }

        /// <summary>
        /// Async void and not awaited by OnConnected, so the service starts in the background.
        /// </summary>
        private async void StartSecondScreenService()
        {
            Log.Write("(+)");
            await SecondScreenService.Current.StartSecondScreenServiceAsync();
        }

        /// <summary>
        /// The service start is awaited before UIBC is enabled, but callers do not wait for either
        /// step.
        /// </summary>
        private async void EnableUibc(string deviceId)
        {
            Log.Write("(+)");
            await SecondScreenService.Current.StartSecondScreenServiceAsync();
            SecondScreenService.Current.EnableUibc(deviceId);
        }

        private void StopSecondScreenService()
        {
            Log.Write("(+)");
            SecondScreenService.Current.StopSecondScreenService();
        }

        /// <summary>
        /// Sets the ids and the start-sent flag before StartSecondScreen runs, so
        /// PrepareLocalPcConnection uses this MCF id and a later failure sends the local-PC stop
        /// intent. The run is always non-exclusive.
        /// </summary>
        public void ProcessLocalPcConnection(string mcfId, SecondScreenDevice device)
        {
            Log.Write("(+)");

            AddDevice(device);
            SelectedMcfDeviceId = mcfId;
            SelectedP2PDeviceId = device.Id;
            isMcfStartMessageSent = true;
            StartSecondScreen(device.Id, device.Name, (int)device.ConnectionType, false);
        }

        public void CancelLocalPcConnection()
        {
            Log.Write("(+)");
            // OnProjectionFailed runs until its first await before the flag is set. The flag then
            // stays true until StartProjectingAsync or the next StartSecondScreen resets it.
            OnProjectionFailed("Canceled");
            IsCanceled = true;
        }

        /// <summary>
        /// A forced call only disconnects the display and returns. Otherwise it closes the TCP link
        /// when one is open, or else the display, and records DisconnectClicked for the
        /// disconnected analytics event.
        /// </summary>
        public async Task Disconnect(bool force = false)
        {
            Log.Write("(+) force = " + force);

            if (force)
            {
                DisplayHelper.DisconnectDisplay();
                return;
            }

            if (ScreenSaver.Current.IsTcpConnected)
            {
                await ScreenSaver.Current.DisconnectTcp();
            }
            else
            {
                DisplayHelper.DisconnectDisplay();
            }

            SecondScreenAnalytics.DisconnectStatus = DisconnectedEventValue.DisconnectClicked;
        }
    }
}
