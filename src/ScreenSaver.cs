/*
 * Runs the PC side of a TCP link to a tablet used as a second screen, and runs an idle counter
 * that locks, shows a screen saver or disconnects the link based on Windows power and screen saver
 * settings. ListenTcp builds a TcpServer, either from a socket and listener handed over by socket
 * activation or by listening on a fixed port. The server's Connected, Disconnected and Received
 * events drive everything else. On connect it sends setup packets and starts the idle machinery,
 * and on disconnect it tears that down and listens again. A periodic timer adds idle time in 5
 * second steps, and user input, a playing video or a peer message reset it; the result is compared
 * with screen-off and sleep thresholds. A single shared instance is reached through Current, and
 * two locks guard the idle and video timers.
 */
using System;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.System.Threading;
using Windows.UI.Notifications;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Resources;
using Quavilor.SecondScreen.AppService;
using Quavilor.SecondScreen.Connection;
using Quavilor.SecondScreen.Connection.Protocol;
using Quavilor.SecondScreen.Device;
using Quavilor.SecondScreen.Display;
using Quavilor.SecondScreen.Input;
using Quavilor.SecondScreen.Power;
using Quavilor.SecondScreen.Settings;
using Quavilor.SecondScreen.Wcf;
using Quavilor.SecondScreen.Analytics;
using Quavilor.SecondScreen.Analytics.Events;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen
{
    /// <summary>
    /// Holds the connection, rotation, toast and idle-timer state for one second-screen session;
    /// the rest of the program reaches it through the static Current property.
    /// </summary>
    public class ScreenSaver
    {
        /// <summary>
        /// Key looked up in SocketActivityInformation.AllSockets to find a listener handed over by
        /// socket activation.
        /// </summary>
        const string SocketListenerId = "SecondScreenSocketListener";
        /// <summary>
        /// Key looked up in SocketActivityInformation.AllSockets to find an already-connected
        /// socket handed over by socket activation.
        /// </summary>
        const string SocketId = "SecondScreenSocket";
        /// <summary>
        /// Service name passed to ListenAsync when no activation listener exists.
        /// </summary>
        const string PortNumber = "7260";

        TcpServer tcpServer;
        InputListener inputListener;
        ThreadPoolTimer screenSaverTimer;
        ThreadPoolTimer videoStatusTimer;
        ThreadPoolTimer toastNotificationTimer;
        ThreadPoolTimer rotationTimer;
        /// <summary>
        /// Upper bound for the screen-off threshold; a reported zero ("never") or anything longer
        /// is replaced by 60 minutes.
        /// </summary>
        readonly TimeSpan MaxScreenOffTime = TimeSpan.FromMinutes(60);
        /// <summary>
        /// Used only when the system idle timeout is zero, so "never sleep" becomes 60 days of
        /// idle; nonzero values are not capped.
        /// </summary>
        readonly TimeSpan MaxSleepTime = TimeSpan.FromDays(60);
        /// <summary>
        /// Guards creating and cancelling screenSaverTimer so a start and a stop on different
        /// threads don't interleave.
        /// </summary>
        object screenSaverLock = new object();
        /// <summary>
        /// Guards creating and cancelling videoStatusTimer, the same way screenSaverLock guards the
        /// idle timer.
        /// </summary>
        object videoStatusLock = new object();

        /// <summary>
        /// The bool argument is IsPcLink at the time of the call, so listeners can tell the PC-link
        /// mode from the full idle mode.
        /// </summary>
        public event EventHandler<bool> ScreenSaverStarted;
        public event EventHandler<bool> ScreenSaverStopping;

        /// <summary>
        /// Becomes true when IdleTime passes ScreenOffTime. Input, or an Active screen saver
        /// message from the peer, sets it back to false and restarts the timers.
        /// </summary>
        public bool IsScreenSaverEnabled
        {
            get;
            internal set;
        }

        public bool IsTcpConnected
        {
            get;
            private set;
        }

        /// <summary>
        /// Latches to true from the first MccBody that reports it. Only a disconnect or
        /// DisconnnectTabletWiFi clears it, and while it is true, later MccBody packets are
        /// ignored.
        /// </summary>
        public bool IsMcc
        {
            get;
            private set;
        }

        /// <summary>
        /// When true, StartScreenSaver runs only the input listener, and input while PlaybackStatus
        /// is Playing disconnects the link.
        /// </summary>
        public bool IsPcLink
        {
            get;
            set;
        }

        public bool IsMultiControlInstalled { get; set; }

        /// <summary>
        /// Last playback state reported by the peer; StartScreenSaver resets it to NotPlaying in
        /// PC-link mode.
        /// </summary>
        public PlaybackStatus PlaybackStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// Idle span after which the screen-off handling runs: the smaller of the power screen
        /// timeout and the Windows screen saver timeout, each capped at 60 minutes.
        /// </summary>
        public TimeSpan ScreenOffTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Idle span after which the link is dropped and the screen turned off.
        /// </summary>
        public TimeSpan SleepTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Accumulated idle time. The screen saver timer adds 5 seconds per tick, and input, a
        /// playing video or a timer restart set it back to zero.
        /// </summary>
        public TimeSpan IdleTime
        {
            get;
            private set;
        }

        static ScreenSaver current;
        /// <summary>
        /// Creates the shared instance on first read and returns that same instance afterwards.
        /// </summary>
        public static ScreenSaver Current
        {
            get
            {
                if (current == null)
                {
                    current = new ScreenSaver();
                }

                return current;
            }
        }

        public ISecondScreenDesktopCallback DesktopCallback { get; set; }

        public DisplayOrientation CurrentDisplayOrientation { get; set; }
        /// <summary>
        /// Pending rotation requested by the peer. Null means nothing is pending, and it is cleared
        /// only after DisplayHelper.Rotate reports success.
        /// </summary>
        public DisplayOrientation? TargetDisplayOrientation { get; set; }

        /// <summary>
        /// Sets up the server and its event handlers. If activation handed over a live socket, it
        /// treats the link as already connected and starts the session at once, then keeps
        /// listening for new connections. Any exception is only logged, so callers get a completed
        /// task even if listening failed.
        /// </summary>
        public async Task ListenTcp()
        {
            Log.Write("(+)");

            try
            {
                StreamSocket activitySocket = GetActivitySocket();

                if (activitySocket != null)
                {
                    // Wraps the already-connected activation socket so the session continues on it
                    // instead of waiting for a new connection.
                    tcpServer = TcpServer.Create(activitySocket);
                }
                else
                {
                    tcpServer = TcpServer.Create();
                }

                tcpServer.Connected += TcpServer_Connected;
                tcpServer.Disconnected += TcpServer_Disconnected;
                tcpServer.Received += TcpServer_Received;

                // This path skips the protocol request and version packets that
                // TcpServer_Connected sends, and otherwise does the same setup steps.
                if (activitySocket != null)
                {
                    IsTcpConnected = true;

                    DesktopCallback?.OnTcpConnected();

                    NotifyDeviceName(LocalDeviceInformation.GetLocalDeviceName());

                    if (SecondScreenSettings.IsRotationEnabled)
                    {
                        EnableAutoRotation();
                    }
                    else
                    {
                        DisableAutoRotation();
                    }

                    StartScreenSaver();
                }

                // An activation listener, when present, is reused so incoming connections keep
                // arriving through socket activation; otherwise a new listen on PortNumber is
                // awaited.
                StreamSocketListener activityListener = GetActivityListener();

                if (activityListener != null)
                {
                    tcpServer.Listen(activityListener);
                }
                else
                {
                    await tcpServer.ListenAsync(PortNumber);
                }
            }
            catch (Exception ex)
            {
                Log.Write("Exception : " + ex.Message);
            }       
        }

        /// <summary>
        /// Returns the activation listener registered under SocketListenerId, or null when none
        /// exists or the lookup throws.
        /// </summary>
        StreamSocketListener GetActivityListener()
        {
            Log.Write("(+)");

            StreamSocketListener streamSocketListener = null;

            try
            {
                SocketActivityInformation activityInformation;
                if (SocketActivityInformation.AllSockets.TryGetValue(SocketListenerId, out activityInformation))
                {
                    Log.Write("Activity listener exists.");

                    streamSocketListener = activityInformation.StreamSocketListener;
                }
            }
            catch (Exception ex)
            {
                Log.Write("Exception : " + ex.Message);
            }

            return streamSocketListener;
        }

        /// <summary>
        /// Returns the activation socket registered under SocketId, or null when none exists or the
        /// lookup throws.
        /// </summary>
        StreamSocket GetActivitySocket()
        {
            Log.Write("(+)");

            StreamSocket streamSocket = null;

            try
            {
                SocketActivityInformation activityInformation;
                if (Windows.Networking.Sockets.SocketActivityInformation.AllSockets.TryGetValue(SocketId, out activityInformation))
                {
                    Log.Write("Activity socket exists.");

                    streamSocket = activityInformation.StreamSocket;
                }
            }
            catch (Exception ex)
            {
                Log.Write("Exception : " + ex.Message);
            }

            return streamSocket;
        }

        /// <summary>
        /// Unsubscribes the handlers before stopping, so events raised after this point don't reach
        /// this instance; does nothing when no server was created.
        /// </summary>
        public async Task StopListenTcpAsync()
        {
            Log.Write("(+)");

            if (tcpServer != null)
            {
                tcpServer.Connected -= TcpServer_Connected;
                tcpServer.Disconnected -= TcpServer_Disconnected;
                tcpServer.Received -= TcpServer_Received;

                await tcpServer.StopListenAsync();
            }
        }

        /// <summary>
        /// Clears IsTcpConnected first so the periodic timers cancel themselves on their next tick.
        /// It then tells the peer with a Disconnect packet before closing the link locally.
        /// </summary>
        public async Task DisconnectTcp()
        {
            Log.Write("(+)");

            IsTcpConnected = false;

            if (tcpServer != null)
            {
                await tcpServer.SendPacketAsync(new RtspPacket(MethodType.Disconnect).ToPacket());

                tcpServer.Disconnect();
            }
        }

        /// <summary>
        /// Runs on each new connection. The protocol request is awaited, and the later packets go
        /// out through async void helpers that are not awaited, so this handler doesn't wait for
        /// them to finish. The cursor choice applies only in PC-link mode.
        /// </summary>
        internal async void TcpServer_Connected(object sender, ConnectedEventArgs e)
        {
            Log.Write("(+)");

            IsTcpConnected = true;

            DesktopCallback?.OnTcpConnected();

            // Sent first and awaited, so the protocol request goes out before the version and
            // settings packets.
            await SetupProtocolVersionAsync();

            SendAppVersion();

            if (IsPcLink)
            {
                if (IsMultiControlInstalled)
                {
                    EnableHardwareCursor();
                }
                else
                {
                    DisableHardwareCursor();
                }
            }

            NotifyDeviceName(LocalDeviceInformation.GetLocalDeviceName());

            if (SecondScreenSettings.IsRotationEnabled)
            {
                EnableAutoRotation();
            }
            else
            {
                DisableAutoRotation();
            }

            // Starts idle tracking only after the setup packets have been queued.
            StartScreenSaver();
        }

        /// <summary>
        /// Sends a bare Request packet; does nothing when there is no server.
        /// </summary>
        async Task SetupProtocolVersionAsync()
        {
            Log.Write("(+)");

            if (tcpServer != null)
            {
                await tcpServer.SendPacketAsync(new RtspPacket(MethodType.Request).ToPacket());
            }
        }

        /// <summary>
        /// Tells the peer to turn auto-rotation on; like the other setters below, it is
        /// fire-and-forget through SendPacket.
        /// </summary>
        public void EnableAutoRotation()
        {
            Log.Write("(+)");

            SendPacket(MethodType.PostRequest, new AutoRotationBody(AutoRotationState.On));
        }

        public void DisableAutoRotation()
        {
            Log.Write("(+)");

            SendPacket(MethodType.PostRequest, new AutoRotationBody(AutoRotationState.Off));
        }

        /// <summary>
        /// Reports the PC's orientation to the peer as a UseEvent packet.
        /// </summary>
        public void NotifyRotationDegree(DisplayOrientation orientation)
        {
            Log.Write("(+)");

            SendPacket(MethodType.UseEvent, new RotationBody(orientation));
        }

        public void NotifyDeviceName(string deviceName)
        {
            Log.Write("(+)");

            SendPacket(MethodType.UseEvent, new DeviceNameBody(deviceName));
        }

        /// <summary>
        /// Clears IsMcc before asking the tablet to drop its Wi-Fi, so a later MccBody can set it
        /// again.
        /// </summary>
        public void DisconnnectTabletWiFi()
        {
            Log.Write("(+)");

            IsMcc = false;

            SendPacket(MethodType.PostRequest, new WiFiConnectionBody(WiFiConnectionState.Disconnect));
        }

        public void EnableHardwareCursor()
        {
            Log.Write("(+)");

            SendPacket(MethodType.PostRequest, new HardwareCursorBody(HardwareCursorState.Enable));
        }

        public void DisableHardwareCursor()
        {
            Log.Write("(+)");

            SendPacket(MethodType.PostRequest, new HardwareCursorBody(HardwareCursorState.Disable));
        }

        /// <summary>
        /// Builds and sends an RTSP packet with an optional body. Callers can't await it, and it
        /// does nothing when no server exists.
        /// </summary>
        async void SendPacket(MethodType methodType, IRtspBody body = null)
        {
            Log.Write("(+)");

            if (tcpServer != null)
            {
                await tcpServer.SendPacketAsync(new RtspPacket(methodType, body).ToPacket());
            }
        }

        /// <summary>
        /// Resets the connection state, cancels any pending slow-connection toast and clears the
        /// app's shown toasts. It then tells the desktop and rebuilds the server by stopping and
        /// re-running ListenTcp before tearing down the idle machinery.
        /// </summary>
        internal async void TcpServer_Disconnected(object sender, DisconnectedEventArgs e)
        {
            Log.Write("(+)");

            IsTcpConnected = false;
            IsMcc = false;

            StopToastNotificationTimer();

            try
            {
                ToastNotificationManager.History.Clear();
            }
            catch (Exception ex)
            {
                Log.Write("Exception : " + ex.Message);
            }

            DesktopCallback?.OnTcpDisconnected();
            
            // The old server's handlers are removed before ListenTcp creates a new server and
            // subscribes to that one.
            await StopListenTcpAsync();

            await ListenTcp();

            StopScreenSaver();
        }

        /// <summary>
        /// Parses the packet and branches on the runtime type of its body; body types not listed
        /// here are ignored.
        /// </summary>
        internal void TcpServer_Received(object sender, ReceivedEventArgs e)
        {
            Log.Write("(+)");

            RtspPacket rtspPacket = new RtspPacket(e.Packet);

            switch (rtspPacket.Body)
            {
                case ScreenSaverBody screenSaverBody:
                    // The peer reporting Active while the screen saver is engaged counts as
                    // activity: the flag is cleared and both timers restart.
                    if (screenSaverBody.State == ScreenSaverState.Active && IsScreenSaverEnabled)
                    {
                        ResumeScreenSaverTimer();
                    }
                    break;
                case RotationBody rotationBody:
                    // Rotation requests are dropped entirely when rotation is disabled in
                    // settings; otherwise the newest degree overwrites any pending one.
                    if (SecondScreenSettings.IsRotationEnabled)
                    {
                        TargetDisplayOrientation = rotationBody.Degree;

                        RotateDisplay();
                    }
                    break;
                case MccBody mccBody:
                    // Only acts while IsMcc is false. A report of false leaves it false and still
                    // notifies the desktop, and a report of true also schedules the Wi-Fi toast.
                    if (IsMcc == false)
                    {
                        IsMcc = mccBody.IsMcc;

                        if (IsMcc)
                        {
                            StartToastNotificationTimer();
                        }

                        DesktopCallback?.OnMccStatusUpdated(IsMcc);
                    }
                    break;
                case PlaybackStatusBody playbackStatusBody:
                    PlaybackStatus = playbackStatusBody.Status;
                    break;
            }
        }

        /// <summary>
        /// Throttles rotations. With no timer running, the target is applied at once and a 1 second
        /// timer starts. Calls during that second only update TargetDisplayOrientation, and the
        /// timer then applies the latest one. Example: requests at 0 s and 0.4 s apply the first
        /// immediately and the second at about 1 s.
        /// </summary>
        public void RotateDisplay()
        {
            Log.Write("(+)");

            if (TargetDisplayOrientation.HasValue == false)
            {
                return;
            }

            if (rotationTimer == null)
            {
                Log.Write("rotationTimer is null.");

                ProcessRotation();
            }

            StartRotationTimer();
        }
        
        /// <summary>
        /// Does nothing if a timer is already pending, so repeated requests don't push the deadline
        /// back.
        /// </summary>
        void StartRotationTimer()
        {
            Log.Write("(+)");

            if (rotationTimer != null)
            {
                return;
            }

            rotationTimer = ThreadPoolTimer.CreateTimer(
                (handler) =>
                {
                    // The timer is cleared before rotating, so the next RotateDisplay call rotates
                    // immediately again.
                    StopRotationTimer();

                    ProcessRotation();
                },
                TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Applies TargetDisplayOrientation unless nothing is pending, the display already has that
        /// orientation, or the display is in Extended mode. In those cases, or if Rotate fails, the
        /// target stays pending for a later attempt.
        /// </summary>
        internal void ProcessRotation()
        {
            Log.Write($"(+) TargetDisplayOrientation = {this.TargetDisplayOrientation}, CurrentDisplayOrientation = {this.CurrentDisplayOrientation}");

            if (TargetDisplayOrientation.HasValue == false)
            {
                return;
            }

            if (TargetDisplayOrientation == CurrentDisplayOrientation)
            {
                return;
            }

            if (DisplayHelper.GetCurrentDisplayMode() == DisplayMode.Extended)
            {
                return;
            }

            if (DisplayHelper.Rotate(TargetDisplayOrientation.Value))
            {
                // Sets the orientation through the shared instance, which is this object whenever
                // it was obtained through Current.
                Current.CurrentDisplayOrientation = TargetDisplayOrientation.Value;

                TargetDisplayOrientation = null;
            }
        }

        /// <summary>
        /// Cancels and forgets the rotation timer; safe to call when none exists.
        /// </summary>
        internal void StopRotationTimer()
        {
            Log.Write("(+)");

            if (rotationTimer == null)
            {
                return;
            }

            rotationTimer.Cancel();

            rotationTimer = null;
        }

        /// <summary>
        /// Same restart as after input, but without sending a screen saver packet back to the peer.
        /// </summary>
        private void ResumeScreenSaverTimer()
        {
            IsScreenSaverEnabled = false;

            StartScreenSaverTimer();
            StartVideoStatusTimer();
        }

        /// <summary>
        /// Cancels any pending toast first, so repeated calls show one toast 5 seconds after the
        /// latest call.
        /// </summary>
        public void StartToastNotificationTimer()
        {
            Log.Write("(+)");

            StopToastNotificationTimer();

            toastNotificationTimer = ThreadPoolTimer.CreateTimer(
                (handler) =>
                {
                    ShowDisconnectTabletWiFiToast();
                },
                TimeSpan.FromSeconds(5));
        }

        public void StopToastNotificationTimer()
        {
            Log.Write("(+)");

            if (toastNotificationTimer != null)
            {
                toastNotificationTimer.Cancel();

                toastNotificationTimer = null;
            }
        }

        /// <summary>
        /// Builds a toast from localized strings with one button. SecurityElement.Escape keeps
        /// quotes, ampersands and angle brackets in the text from breaking the XML. The button's
        /// activation is background, with the argument string disconnectTabletWiFi. Failures are
        /// only logged.
        /// </summary>
        internal void ShowDisconnectTabletWiFiToast()
        {
            Log.Write("(+)");

            try
            {
                ResourceLoader resourceLoader = ResourceLoader.GetForViewIndependentUse();

                string toastXmlString = @"
                <toast duration='short'>
                    <visual>
                        <binding template='ToastGeneric'>
                            <text>" + 
                                SecurityElement.Escape(resourceLoader.GetString("DREAM_SECOND_SCREEN_CONNECTION_IS_SLOW_HEADER")) + @"</text>
                            <text>" +
                                SecurityElement.Escape(resourceLoader.GetString("DREAM_DISCONNECTING_YOUR_TABLETS_CURRENTLY_CONNECTED_WI_FI_WILL_MAKE_THE_SECOND_SCREEN_CONNECTION_FASTER")) + @"</text>
                        </binding>
                    </visual>
                    <actions>

                        <action
                            content='" + 
                            SecurityElement.Escape(resourceLoader.GetString("DREAM_DISCONNECT_TABLET_FROM_WI_FI_BUTTON50")) +
                            @"'
                            activationType='background'
                            arguments='disconnectTabletWiFi'/>

                    </actions>
                </toast>";

                var toastXml = new XmlDocument();
                toastXml.LoadXml(toastXmlString);

                var toast = new ToastNotification(toastXml);

                var toastNotifier = ToastNotificationManager.CreateToastNotifier();
                toastNotifier.Show(toast);
            }
            catch (Exception ex)
            {
                Log.Write("Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// In PC-link mode only input is watched, and the idle, video and power handling is
        /// skipped. Otherwise the thresholds are computed before the idle timer starts. Left at
        /// their default of zero, the first tick would see IdleTime above SleepTime and disconnect
        /// at once.
        /// </summary>
        void StartScreenSaver()
        {
            Log.Write("(+)");

            IsScreenSaverEnabled = false;

            if(IsPcLink)
            {
                PlaybackStatus = PlaybackStatus.NotPlaying;
                StartInputListener();

                ScreenSaverStarted?.Invoke(this, IsPcLink);

                return;
            }

            StartVideoStatusTimer();
            StartInputListener();

            RegisterPowerTimeEvent();
            RegisterScreenSaverSettingsEvent();

            SetScreenOffTime();
            SetSleepTime();

            StartScreenSaverTimer();

            ScreenSaverStarted?.Invoke(this, IsPcLink);
        }

        /// <summary>
        /// Mirrors StartScreenSaver for the same mode, and raises ScreenSaverStopping before
        /// anything is torn down.
        /// </summary>
        void StopScreenSaver()
        {
            Log.Write("(+)");

            if (IsPcLink)
            {
                ScreenSaverStopping?.Invoke(this, IsPcLink);

                StopInputListener();

                return;
            }

            ScreenSaverStopping?.Invoke(this, IsPcLink);

            StopVideoStatusTimer();
            StopInputListener();

            DeregisterPowerTimeEvent();
            DeregisterScreenSaverSettingsEvent();

            StopScreenSaverTimer();
        }

        public void PreventScreenOff()
        {
            Log.Write("(+)");

            PowerManager.PreventScreenOff();
        }

        public void AllowScreenOff()
        {
            Log.Write("(+)");

            PowerManager.AllowScreenOff();
        }

        /// <summary>
        /// Subscribes before starting PowerManager, so changes reported right after start are not
        /// missed.
        /// </summary>
        private void RegisterPowerTimeEvent()
        {
            Log.Write("(+)");

            PowerManager.PowerTimeChanged += PowerManager_PowerTimeChanged;
            PowerManager.Start();
        }
        private void DeregisterPowerTimeEvent()
        {
            Log.Write("(+)");

            PowerManager.PowerTimeChanged -= PowerManager_PowerTimeChanged;
            PowerManager.Stop();
        }

        /// <summary>
        /// Subscribes before the watcher starts, for the same reason as RegisterPowerTimeEvent.
        /// </summary>
        public void RegisterScreenSaverSettingsEvent()
        {
            Log.Write("(+)");

            ScreenManager.ScreenSaverSettingsChanged += ScreenManager_ScreenSaverSettingsChanged;
            ScreenManager.StartScreenSaverSettingsWatcher();
        }

        /// <summary>
        /// A screen saver setting change can only affect ScreenOffTime, so SleepTime is left alone.
        /// </summary>
        internal void ScreenManager_ScreenSaverSettingsChanged(object sender, EventArgs e)
        {
            Log.Write("(+)");

            SetScreenOffTime();
        }

        public void DeregisterScreenSaverSettingsEvent()
        {
            Log.Write("(+)");

            ScreenManager.ScreenSaverSettingsChanged -= ScreenManager_ScreenSaverSettingsChanged;
            ScreenManager.StopScreenSaverSettingsWatcher();
        }

        /// <summary>
        /// Takes the smaller of the two capped timeouts. Example: power screen-off of 10 minutes
        /// and an active Windows screen saver of 5 minutes give 5 minutes. With the screen saver
        /// inactive, that side counts as 60 minutes and the 10 minutes win.
        /// </summary>
        private void SetScreenOffTime()
        {
            Log.Write("(+)");

            ScreenOffTime = GetScreenOffTime();

            TimeSpan screenSaverTime = GetWindowsScreenSaverTime();
            if (screenSaverTime < ScreenOffTime)
            {
                ScreenOffTime = screenSaverTime;
            }

            Log.Write("(-) ScreenOffTime = " + ScreenOffTime.ToString(@"hh\:mm\:ss"));
        }

        private void SetSleepTime()
        {
            SleepTime = GetSleepTime();
        }

        /// <summary>
        /// Every 10 seconds it asks the desktop service whether video is playing and zeroes
        /// IdleTime if so, which keeps the screen from going off during playback. It cancels itself
        /// once the link is down, and on any exception it aborts the service client and stops
        /// polling.
        /// </summary>
        private void StartVideoStatusTimer()
        {
            Log.Write("(+)");

            StopVideoStatusTimer();

            lock (videoStatusLock)
            {
                videoStatusTimer = ThreadPoolTimer.CreatePeriodicTimer(
                    (handler) =>
                    {
                        try
                        {
                            if (IsTcpConnected == false)
                            {
                                handler.Cancel();
                            }

                            if (SecondScreenService.Current.IsVideoPlaying())
                            {
                                IdleTime = TimeSpan.Zero;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Exception : " + ex.Message);

                            NetTcpServiceClient.Abort();

                            handler.Cancel();
                        }
                    },
                    TimeSpan.FromSeconds(10));
            }
        }

        private void StopVideoStatusTimer()
        {
            Log.Write("(+)");

            lock (videoStatusLock)
            {
                if (videoStatusTimer != null)
                {
                    videoStatusTimer.Cancel();
                    videoStatusTimer = null;
                }
            }
        }

        /// <summary>
        /// Recomputes both thresholds from the new power settings; the running idle count is kept.
        /// </summary>
        internal void PowerManager_PowerTimeChanged(object sender, PowerManager.POWER_CURRENT_TIME e)
        {
            Log.Write("(+)");

            SetScreenOffTime();
            SetSleepTime();
        }

        /// <summary>
        /// Converts the power screen timeout from minutes. Zero ("never") and values above 60 both
        /// become 60 minutes; for example, 0 becomes 60:00 and 90 becomes 60:00.
        /// </summary>
        private TimeSpan GetScreenOffTime()
        {
            Log.Write("(+)");

            TimeSpan screenOffTime = TimeSpan.FromMinutes(PowerManager.GetPowerCurrentTime().screen);
            if (screenOffTime == TimeSpan.Zero || screenOffTime > MaxScreenOffTime)
            {
                screenOffTime = MaxScreenOffTime;
            }

            Log.Write("(-) screenOffTime = " + screenOffTime.ToString(@"hh\:mm\:ss"));

            return screenOffTime;
        }

        /// <summary>
        /// Converts the idle sleep timeout from minutes; zero becomes MaxSleepTime (60 days), and
        /// any other value is used as is.
        /// </summary>
        private TimeSpan GetSleepTime()
        {
            Log.Write("(+)");

            TimeSpan sleepTime = TimeSpan.FromMinutes(PowerManager.GetPowerCurrentTime().idle);
            if (sleepTime == TimeSpan.Zero)
            {
                sleepTime = MaxSleepTime;
            }

            Log.Write("(-) sleepTime = " + sleepTime.ToString(@"hh\:mm\:ss"));

            return sleepTime;
        }

        /// <summary>
        /// Treats an inactive screen saver, a zero timeout or one above 60 minutes as the 60-minute
        /// cap, so only an active, shorter screen saver lowers ScreenOffTime.
        /// </summary>
        private TimeSpan GetWindowsScreenSaverTime()
        {
            Log.Write("(+)");

            TimeSpan screenSaverTime = ScreenManager.GetScreenSaverTimeout();
            if (ScreenManager.IsScreenSaverActive() == false || screenSaverTime == TimeSpan.Zero || screenSaverTime > MaxScreenOffTime)
            {
                screenSaverTime = MaxScreenOffTime;
            }

            Log.Write("(+) screenSaverTime = " + screenSaverTime.ToString(@"hh\:mm\:ss"));

            return screenSaverTime;
        }

        /// <summary>
        /// Creates a fresh listener on each call and subscribes to its Detected event.
        /// </summary>
        private void StartInputListener()
        {
            Log.Write("(+)");

            inputListener = new InputListener();

            inputListener.Detected += InputListener_Detected;
            inputListener.Start();
        }

        /// <summary>
        /// Stops the most recent listener and detaches it from InputListener_Detected.
        /// </summary>
        private void StopInputListener()
        {
            Log.Write("(+)");

            if (inputListener != null)
            {
                inputListener.Detected -= InputListener_Detected;
                inputListener.Stop();
            }
        }

        /// <summary>
        /// In PC-link mode, input during playback drops the link and is otherwise ignored. In the
        /// other mode, input after the screen-off point clears the flag, restarts both timers and
        /// sends an Active screen saver packet to the peer. Every input then zeroes IdleTime.
        /// </summary>
        internal async void InputListener_Detected(object sender, DetectedEventArgs e)
        {
            if (IsPcLink)
            {
                if (PlaybackStatus == PlaybackStatus.Playing)
                {
                    await DisconnectTcp();
                }

                return;
            }

            if (IsScreenSaverEnabled)
            {
                Log.Write("IsScreenSaverEnabled == true");

                IsScreenSaverEnabled = false;

                StartScreenSaverTimer();
                StartVideoStatusTimer();
                DisableScreenSaver();
            }

            IdleTime = TimeSpan.Zero;
        }

        #region ScreenSaverTimer

        /// <summary>
        /// Zeroes IdleTime and replaces any running timer. Each 5 second tick adds 5 seconds and
        /// checks sleep before screen-off. Example: with ScreenOffTime 5 minutes and SleepTime 10
        /// minutes, the checks are strict, so screen-off fires at the 305 s tick and sleep at the
        /// 605 s tick.
        /// </summary>
        private void StartScreenSaverTimer()
        {
            Log.Write("(+)");

            IdleTime = TimeSpan.Zero;

            StopScreenSaverTimer();

            lock (screenSaverLock)
            {
                screenSaverTimer = ThreadPoolTimer.CreatePeriodicTimer(
                    (handler) =>
                    {
                        if (IsTcpConnected == false)
                        {
                            // Cancels future ticks once the link is down, but the current tick
                            // still runs to the end.
                            handler.Cancel();
                        }

                        Log.Write("IdleTime = " + IdleTime.ToString(@"hh\:mm\:ss"));

                        IdleTime = IdleTime.Add(TimeSpan.FromSeconds(5));

                        if (IdleTime > SleepTime)
                        {
                            HandleSleepTimeout();

                            handler.Cancel();

                            return;
                        }

                        // Setting the flag before calling the handler makes screen-off run once
                        // per idle period, until input or a peer message clears it.
                        if (IdleTime > ScreenOffTime && IsScreenSaverEnabled == false)
                        {
                            IsScreenSaverEnabled = true;

                            HandleScreenOffTimeout();
                        }
                    },
                    TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// Drops the link, turns the screen off and records SleepTimeout as the disconnect reason
        /// for analytics.
        /// </summary>
        private async void HandleSleepTimeout()
        {
            Log.Write("Sleep timeout!");

            await DisconnectTcp();

            ScreenManager.TurnScreenOff();

            SecondScreenAnalytics.DisconnectStatus = DisconnectedEventValue.SleepTimeout;
        }

        /// <summary>
        /// Stops video polling, so playback no longer resets idle time. It locks the workstation
        /// when locking is on or the screen saver is secure. It then runs the Windows screen saver
        /// after 3 seconds, or, with no screen saver set, sends Inactive to the peer. Both steps
        /// need IsScreenSaverEnabled to still be true, so input in the meantime cancels them.
        /// </summary>
        private async void HandleScreenOffTimeout()
        {
            Log.Write("Scree off timeout!");

            StopVideoStatusTimer();

            if (LockManager.IsLockEnabled() || ScreenManager.IsScreenSaverSecure())
            {
                Log.Write("Lock the PC");

                LockManager.LockWorkStation();
            }

            if (ScreenManager.IsScreenSaverActive())
            {
                Log.Write("Run screen saver");

                await Task.Delay(TimeSpan.FromSeconds(3));

                if (IsScreenSaverEnabled)
                {
                    ScreenManager.RunScreenSaver();
                }
            }
            else if (IsScreenSaverEnabled)
            {
                EnableScreenSaver();
            }
        }

        /// <summary>
        /// Cancels and forgets the idle timer under its lock; safe to call when none is running.
        /// </summary>
        private void StopScreenSaverTimer()
        {
            Log.Write("(+)");

            lock (screenSaverLock)
            {
                if (screenSaverTimer != null)
                {
                    screenSaverTimer.Cancel();
                    screenSaverTimer = null;
                }
            }
        }

        /// <summary>
        /// Sends ScreenSaverState.Inactive to the peer in a PostRequest packet.
        /// </summary>
        private async void EnableScreenSaver()
        {
            Log.Write("(+)");

            if (tcpServer != null)
            {
                await tcpServer.SendPacketAsync(new RtspPacket(MethodType.PostRequest, new ScreenSaverBody(ScreenSaverState.Inactive)).ToPacket());
            }
        }

        /// <summary>
        /// Sends ScreenSaverState.Active to the peer in a PostRequest packet.
        /// </summary>
        private async void DisableScreenSaver()
        {
            Log.Write("(+)");

            if (tcpServer != null)
            {
                await tcpServer.SendPacketAsync(new RtspPacket(MethodType.PostRequest, new ScreenSaverBody(ScreenSaverState.Active)).ToPacket());
            }
        }

        #endregion

        private async void SendAppVersion()
        {
            Log.Write("(+)");

            if (tcpServer != null)
            {
                string version = string.Format(
                        "{0}.{1}.{2}.{3}",
                        Package.Current.Id.Version.Major,
                        Package.Current.Id.Version.Minor,
                        Package.Current.Id.Version.Build,
                        Package.Current.Id.Version.Revision
                    );

                await tcpServer.SendPacketAsync(new RtspPacket(MethodType.UseEvent, new VersionBody(version)).ToPacket());
            }
        }

        /// <summary>
        /// Sends the cursor type as its enum member name rather than its number. Enum.GetName
        /// returns null for a value that is not a defined member.
        /// </summary>
        public async void SendCursor(MouseCursorType cursorType)
        {
            Log.Write("(+)");

            if (tcpServer != null)
            {
                await tcpServer.SendPacketAsync(new RtspPacket(MethodType.PostRequest, new CursorBody(Enum.GetName(typeof(MouseCursorType), cursorType))).ToPacket());
            }
        }
    }
}
