/*
 * Drives the screen-saver side of the second-screen link over a real local TCP socket, with Tablet
 * standing in for the tablet. Each test starts from TestSupport.Reset through the callback field,
 * and Connect restarts listening, checks the fixed setup packets and waits for ScreenSaverStarted.
 * After that a test moves data both ways: tablet packets reach ScreenSaver properties or the
 * stubbed machine state, and ScreenSaver calls or machine changes come back as packets read with
 * Next. The last test checks RtspPacket formatting and TcpServer.TakePacket framing without any
 * socket.
 */
using Quavilor.SecondScreen.Connection;
using Quavilor.SecondScreen.Connection.Protocol;
using Quavilor.SecondScreen.Device;
using Quavilor.SecondScreen.Display;
using Quavilor.SecondScreen.Input;
using Quavilor.SecondScreen.Settings;
using Stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    /// <summary>
    /// Tablet side of the link: connects to the listener as soon as it is constructed, so the
    /// server must already be listening.
    /// </summary>
    class Tablet : IDisposable
    {
        /// <summary>
        /// The 10 s receive timeout makes Next throw instead of hanging when an expected packet
        /// never comes.
        /// </summary>
        readonly TcpClient client = new TcpClient("127.0.0.1", 7260) { ReceiveTimeout = 10000 };
        StreamReader reader;

        /// <summary>"METHOD name: value"; null when closed.</summary>
        public string Next()
        {
            // The reader is created on the first read and then kept, so text it has buffered past
            // one packet is still there for the next call.
            reader = reader ?? new StreamReader(client.GetStream());
            // The first word of the start line is the method, for example "POST_REQUEST" from
            // "POST_REQUEST * RTSP/1.0"; a null line means the server closed the stream.
            string line = reader.ReadLine(), method = line?.Split(' ')[0];
            int length = 0;
            // Reads header lines up to the blank line; when the start line was null the loop does
            // not run at all.
            while (line != null && (line = reader.ReadLine()) != "")
            {
                // "Content-Length:" is 15 characters long, so " 24" is left and int.Parse accepts
                // its leading space; any other header keeps the current length.
                length = line.StartsWith("Content-Length:") ? int.Parse(line.Substring(15)) : length;
            }

            var body = new char[length];
            // Reads exactly the body; with length 0 this reads nothing.
            reader.ReadBlock(body, 0, length);
            // For example, a body of "screen_saver: Inactive\r\n" gives "POST_REQUEST
            // screen_saver: Inactive", and a packet with no body gives just "REQUEST" after Trim.
            return method == null ? null : (method + " " + new string(body)).Trim();
        }

        public void Send(string line)
        {
            // The length adds 2 for the trailing CRLF: "rotation: 90" is 12 characters, so the
            // header says 14.
            byte[] packet = Encoding.ASCII.GetBytes($"POST_REQUEST * RTSP/1.0\r\nContent-Length: {line.Length + 2}\r\n\r\n{line}\r\n");
            client.GetStream().Write(packet, 0, packet.Length);
        }

        public void Dispose() => client.Close();
    }

    public class ScreenSaverTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Reset runs before every test here.
        /// </summary>
        readonly RecordingCallback callback = TestSupport.Reset();
        readonly ScreenSaver screenSaver = ScreenSaver.Current;

        static int Orientation => Machine.Get<int>("displays[0].orientation");

        /// <summary>
        /// Raising the stubbed last-input tick by one is how these tests stand in for user input on
        /// the PC.
        /// </summary>
        static void Input() => Machine.Set("input.lastInputTime", Machine.Get<int>("input.lastInputTime") + 1);

        /// <summary>Listens afresh, connects, checks the setup packets.</summary>
        Tablet Connect(bool pcLink = false)
        {
            // The properties are set before listening starts, so the setup packets reflect them.
            screenSaver.DesktopCallback = callback;
            screenSaver.IsPcLink = pcLink;
            screenSaver.IsMultiControlInstalled = true;
            // Stopping first gives each test a fresh listener even if an earlier one was left
            // running.
            screenSaver.StopListenTcpAsync().Wait();
            screenSaver.ListenTcp().Wait();
            bool started = false;
            // Subscribed before the tablet connects, so a start raised during the handshake is not
            // missed.
            screenSaver.ScreenSaverStarted += (sender, e) => started = true;

            var tablet = new Tablet();
            // PC-link mode adds the hardware_cursor packet, so five setup packets are read instead
            // of four.
            var setup = Enumerable.Range(0, pcLink ? 5 : 4).Select(x => tablet.Next()).ToArray();
            // The version text is not fixed, so only its prefix is checked and the received line
            // is reused in the expected list.
            Assert.StartsWith("USE_EVENT version: ", setup[1]);
            // Without PC link the Where drops the hardware_cursor entry, leaving REQUEST, version,
            // device_name, auto_rotation Off, in that order.
            Assert.Equal(new[] { "REQUEST", setup[1], "POST_REQUEST hardware_cursor: Enable", "USE_EVENT device_name: " + LocalDeviceInformation.GetLocalDeviceName(),
                "POST_REQUEST auto_rotation: Off" }.Where(x => pcLink || !x.Contains("cursor")), setup);
            Assert.NotEmpty(callback.Calls("OnTcpConnected"));
            Wait.Until(() => started);
            return tablet;
        }

        [Fact]
        public void PcLinkInputWhileTabletPlaysDisconnectsAndListensAgain()
        {
            using (var tablet = Connect(pcLink: true))
            {
                tablet.Send("playback_status: Playing");
                Wait.Until(() => screenSaver.PlaybackStatus == PlaybackStatus.Playing);
                // With the tablet playing, PC input in PC-link mode makes the server send
                // DISCONNECT.
                Input();
                Assert.Equal("DISCONNECT", tablet.Next());
                callback.WaitFor("OnTcpDisconnected");
            }

            // A second connection is answered with REQUEST, which shows the server is listening
            // again after the disconnect.
            using (var tablet = new Tablet())
            {
                Assert.Equal("REQUEST", tablet.Next());
            }
        }

        [Fact]
        public void PcToTabletMethodsReachTheTablet()
        {
            using (var tablet = Connect())
            {
                screenSaver.EnableAutoRotation();
                screenSaver.DisableAutoRotation();
                // Portrait goes out as rotation 90.
                screenSaver.NotifyRotationDegree(DisplayOrientation.Portrait);
                screenSaver.NotifyDeviceName("Office PC");
                screenSaver.DisconnnectTabletWiFi();
                screenSaver.EnableHardwareCursor();
                screenSaver.DisableHardwareCursor();
                screenSaver.SendCursor(MouseCursorType.Hand);
                // Each call sends one packet, and they arrive in call order, so eight reads match
                // the eight calls.
                Assert.Equal("POST_REQUEST auto_rotation: On|POST_REQUEST auto_rotation: Off|USE_EVENT rotation: 90|USE_EVENT device_name: Office PC|" +
                    "POST_REQUEST wifi_connection: Disconnect|POST_REQUEST hardware_cursor: Enable|POST_REQUEST hardware_cursor: Disable|POST_REQUEST cursor: Hand",
                    string.Join("|", Enumerable.Range(0, 8).Select(x => tablet.Next())));

                screenSaver.PreventScreenOff();
                // Read between the two calls because AllowScreenOff clears the same flag.
                bool prevented = Machine.Get<bool>("power.displayRequired");
                screenSaver.AllowScreenOff();
                Assert.True(prevented && !Machine.Get<bool>("power.displayRequired"));

                screenSaver.DisconnectTcp().Wait();
                Assert.Equal("DISCONNECT", tablet.Next());
                // After DISCONNECT the server closes the stream, so Next returns null.
                Assert.Null(tablet.Next());
                callback.WaitFor("OnTcpDisconnected");
            }
        }

        [Fact]
        public void RotatesAtMostOnceASecondAndNeverWhenExtended()
        {
            using (var tablet = Connect())
            {
                // A single display marked as the second screen, with SecondScreenOnly mode, is the
                // state in which tablet rotation is applied.
                Machine.Set("displays", new[] { new { deviceName = "T", width = 1600, height = 1000, orientation = 0, isSecondScreen = true } });
                Machine.Set("displayMode", "SecondScreenOnly");
                SecondScreenSettings.IsRotationEnabled = true;
                screenSaver.CurrentDisplayOrientation = DisplayOrientation.Landscape;

                tablet.Send("rotation: 90");
                // The second request comes straight after the first, so the one-per-second limit
                // holds it back.
                tablet.Send("rotation: 180"); // applied a second later
                Wait.Until(() => Orientation == 90);
                DateTime first = DateTime.Now;
                Wait.Until(() => Orientation == 180);
                // The bound is 0.8 s rather than 1 s to leave room for the 50 ms polling in
                // Wait.Until.
                Assert.True(DateTime.Now - first > TimeSpan.FromSeconds(0.8));

                Machine.Set("displayMode", "Extended");
                tablet.Send("rotation: 0");
                // 2.5 s is longer than the one-second limit, so a delayed rotation would already
                // show; in Extended mode it must stay at 180.
                System.Threading.Thread.Sleep(2500);
                Assert.Equal(180, Orientation);
            }
        }

        [Fact]
        public void MccShowsToastLaterWhoseButtonDisconnectsTabletWiFi()
        {
            var log = new StringWriter();
            TextWriter error = Console.Error;
            using (var tablet = Connect())
            {
                // The log is synchronized because the toast may be written from another thread.
                Console.SetError(TextWriter.Synchronized(log));
                tablet.Send("mcc: true");
                Assert.Equal(true, callback.WaitFor("OnMccStatusUpdated")[0][0]);
                // Checked right after the MCC callback: the toast must not come at once, only
                // later.
                Assert.DoesNotContain("toast:", log.ToString());
                Wait.Until(() => log.ToString().Contains("toast: Second screen connection is slow"));
                Console.SetError(error);

                screenSaver.DisconnnectTabletWiFi();
                Assert.Equal("POST_REQUEST wifi_connection: Disconnect", tablet.Next());
            }
        }

        [Fact]
        public void IdlePcLocksAndRunsSaverThenInputOrTabletWakes()
        {
            using (var tablet = Connect())
            {
                Machine.Set("screenSaver", new { active = true, timeoutSeconds = 5 });
                Machine.Set("lock", new { enabled = true, locked = false });
                Machine.Set("power.sleepMinutes", 45);
                // These times derive from the machine file: a 5 s saver timeout and 45 sleep
                // minutes.
                Wait.Until(() => screenSaver.ScreenOffTime == TimeSpan.FromSeconds(5) && screenSaver.SleepTime == TimeSpan.FromMinutes(45));
                // Allows 25 s, longer than the default 10, for the idle saver and lock to start.
                Wait.Until(() => Machine.Get<bool>("screenSaver.running") && Machine.Get<bool>("lock.locked"), 25);

                Input();
                Assert.Equal("POST_REQUEST screen_saver: Active", tablet.Next());

                screenSaver.IsScreenSaverEnabled = true;
                tablet.Send("screen_saver: Active");
                // When the tablet reports its own screen saver as active, IsScreenSaverEnabled is
                // cleared.
                Wait.Until(() => screenSaver.IsScreenSaverEnabled == false);
            }
        }

        /// <summary>Screen-off: min of both, capped at 60 min, 0 = never. Sleep 0: 60 days.</summary>
        [Theory]
        [InlineData(15, true, 600, 30, 10, 30)]
        [InlineData(0, false, 60, 0, 60, 86400)]
        [InlineData(90, true, 0, 120, 60, 120)]
        public void TimesFollowThePowerPlanAndScreenSaver(int screen, bool saver, int saverSeconds, int sleep, int screenOff, int sleepTime)
        {
            Machine.Set("power", new { screenOffMinutes = screen, sleepMinutes = sleep });
            Machine.Set("screenSaver", new { active = saver, timeoutSeconds = saverSeconds });

            // Called directly with a null sender and the stub's current times, so no event is
            // needed.
            screenSaver.PowerManager_PowerTimeChanged(null, Power.PowerManager.GetPowerCurrentTime());

            Assert.Equal(TimeSpan.FromMinutes(screenOff), screenSaver.ScreenOffTime);
            Assert.Equal(TimeSpan.FromMinutes(sleepTime), screenSaver.SleepTime);
        }

        [Fact]
        public void PacketsRoundTripAndAreFramedByContentLength()
        {
            string packet = new RtspPacket(MethodType.PostRequest, new ScreenSaverBody(ScreenSaverState.Inactive)).ToPacket();
            // 24 is the 22 characters of "screen_saver: Inactive" plus CRLF.
            Assert.Equal("POST_REQUEST * RTSP/1.0\r\nContent-Length: 24\r\n\r\nscreen_saver: Inactive\r\n", packet);
            // A packet using bare LF line ends parses and prints back in the CRLF form.
            Assert.Equal(packet, new RtspPacket(packet.Replace("\r", "")).ToPacket());
            // A body value that is not recognised, here "up", leaves Body null.
            Assert.Null(new RtspPacket("USE_EVENT * RTSP/1.0\n\nrotation: up\n").Body);

            // "Café" takes more bytes in UTF-8 than characters, so the split below is checked with
            // a multi-byte body.
            string name = new RtspPacket(MethodType.UseEvent, new DeviceNameBody("Café")).ToPacket();
            var data = new List<byte>(Encoding.UTF8.GetBytes(name + packet + "REQUEST * RTSP/1.0\r\nContent"));
            Assert.Equal(name, TcpServer.TakePacket(data));
            Assert.Equal(packet, TcpServer.TakePacket(data));
            // The third packet's header is not complete yet, so nothing is taken and its bytes
            // stay in the list.
            Assert.Null(TcpServer.TakePacket(data));
            data.AddRange(Encoding.UTF8.GetBytes("-Length: 0\r\n\r\n"));
            // Once the header ends, a Content-Length of 0 makes the packet complete with no body.
            Assert.Equal("REQUEST * RTSP/1.0\r\nContent-Length: 0\r\n\r\n", TcpServer.TakePacket(data));
        }
    }
}
