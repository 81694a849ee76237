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
    /// <summary>The tablet's end of the link: a TCP client on 127.0.0.1:7260.</summary>
    class Tablet : IDisposable
    {
        readonly TcpClient client = new TcpClient("127.0.0.1", 7260) { ReceiveTimeout = 10000 };
        readonly StreamReader reader;

        public Tablet()
        {
            reader = new StreamReader(client.GetStream(), Encoding.UTF8);
        }

        /// <summary>The next packet as "METHOD name: value", or null once the PC has closed the link.</summary>
        public string Next()
        {
            string line = reader.ReadLine();
            if (line == null)
            {
                return null;
            }

            string method = line.Split(' ')[0];
            int length = 0;
            while ((line = reader.ReadLine()) != "")
            {
                length = line.StartsWith("Content-Length:") ? int.Parse(line.Substring(15)) : length;
            }

            var body = new char[length];
            reader.ReadBlock(body, 0, length);
            return (method + " " + new string(body)).Trim();
        }

        public void Send(string parameter)
        {
            byte[] packet = Encoding.UTF8.GetBytes($"POST_REQUEST * RTSP/1.0\r\nContent-Length: {parameter.Length + 2}\r\n\r\n{parameter}\r\n");
            client.GetStream().Write(packet, 0, packet.Length);
        }

        public void Dispose()
        {
            client.Close();
        }
    }

    public class ScreenSaverTests
    {
        readonly RecordingCallback callback = new RecordingCallback();
        ScreenSaver screenSaver = ScreenSaver.Current;

        /// <summary>Listens afresh, connects a tablet and reads the setup packets.</summary>
        Tablet Connect(bool pcLink = false)
        {
            Machine.Set("power", new { screenOffMinutes = 10, sleepMinutes = 30 });
            Machine.Set("screenSaver", new { active = false, timeoutSeconds = 600, secure = false });
            Machine.Set("lock", new { enabled = false });
            Machine.Set("input", new { lastInputTime = 0 });
            SecondScreenSettings.IsRotationEnabled = false;
            screenSaver.DesktopCallback = callback;
            screenSaver.IsPcLink = pcLink;
            screenSaver.IsMultiControlInstalled = true;
            screenSaver.StopListenTcpAsync().Wait();
            screenSaver.ListenTcp().Wait();

            var tablet = new Tablet();
            var setup = Enumerable.Range(0, pcLink ? 5 : 4).Select(x => tablet.Next()).ToList();
            var expected = new List<string> { "REQUEST", "USE_EVENT version: " + screenSaver.GetType().Assembly.GetName().Version,
                "USE_EVENT device_name: " + LocalDeviceInformation.GetLocalDeviceName(), "POST_REQUEST auto_rotation: Off" };
            if (pcLink)
            {
                expected.Insert(2, "POST_REQUEST hardware_cursor: Enable");
            }

            Assert.Equal(expected.Skip(2), setup.Skip(2));
            Assert.Equal(expected[0], setup[0]);
            Assert.StartsWith("USE_EVENT version: ", setup[1]);
            callback.WaitFor("OnTcpConnected");
            return tablet;
        }

        [Fact]
        public void ConnectSendsSetupInOrderAndDisconnectListensAgain()
        {
            Connect(pcLink: true).Dispose();
            callback.WaitFor("OnTcpDisconnected");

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
                screenSaver.NotifyRotationDegree(DisplayOrientation.Portrait);
                screenSaver.NotifyDeviceName("Café PC");
                screenSaver.DisconnnectTabletWiFi();
                screenSaver.EnableHardwareCursor();
                screenSaver.DisableHardwareCursor();
                screenSaver.SendCursor(MouseCursorType.Hand);
                Assert.Equal(new[] { "POST_REQUEST auto_rotation: On", "POST_REQUEST auto_rotation: Off", "USE_EVENT rotation: 90",
                    "USE_EVENT device_name: Café PC", "POST_REQUEST wifi_connection: Disconnect", "POST_REQUEST hardware_cursor: Enable",
                    "POST_REQUEST hardware_cursor: Disable", "POST_REQUEST cursor: Hand" }, Enumerable.Range(0, 8).Select(x => tablet.Next()));

                screenSaver.PreventScreenOff();
                Assert.True(Machine.Get<bool>("power.displayRequired"));
                screenSaver.AllowScreenOff();
                Assert.False(Machine.Get<bool>("power.displayRequired"));

                screenSaver.DisconnectTcp().Wait();
                Assert.Equal("DISCONNECT", tablet.Next());
                Assert.Null(tablet.Next());
                callback.WaitFor("OnTcpDisconnected");
            }
        }

        [Fact]
        public void RotationIsAppliedAtMostOnceASecondAndNeverInExtendedMode()
        {
            using (var tablet = Connect())
            {
                Machine.Set("displays", new[] { new { deviceName = "\\\\.\\DISPLAY2", width = 1600, height = 1000, orientation = 0, isMiracast = true, isSecondScreen = true } });
                Machine.Set("displayMode", "SecondScreenOnly");
                SecondScreenSettings.IsRotationEnabled = true;
                screenSaver.CurrentDisplayOrientation = DisplayOrientation.Landscape;

                tablet.Send("rotation: 90");
                tablet.Send("rotation: 180");
                Wait.Until(() => screenSaver.CurrentDisplayOrientation == DisplayOrientation.Portrait);
                DateTime first = DateTime.Now;
                Assert.Equal(1000, Machine.Get<int>("displays[0].width"));
                Wait.Until(() => screenSaver.CurrentDisplayOrientation == DisplayOrientation.LandscapeFlipped);
                Assert.True(DateTime.Now - first > TimeSpan.FromSeconds(0.8));

                Machine.Set("displayMode", "Extended");
                tablet.Send("rotation: 0");
                System.Threading.Thread.Sleep(2500);
                Assert.Equal(180, Machine.Get<int>("displays[0].orientation"));
            }
        }

        [Fact]
        public void MccShowsToastAfterFiveSecondsAndItsButtonDisconnectsTabletWiFi()
        {
            var log = new StringWriter();
            TextWriter error = Console.Error;
            Console.SetError(TextWriter.Synchronized(log));
            try
            {
                using (var tablet = Connect())
                {
                    tablet.Send("mcc: true");
                    Assert.Equal(true, callback.WaitFor("OnMccStatusUpdated")[0][0]);
                    DateTime reported = DateTime.Now;
                    Wait.Until(() => log.ToString().Contains("[stand-in] toast: Second screen connection is slow"));
                    Assert.True(DateTime.Now - reported > TimeSpan.FromSeconds(4));

                    screenSaver.DisconnnectTabletWiFi();
                    Assert.Equal("POST_REQUEST wifi_connection: Disconnect", tablet.Next());
                }
            }
            finally
            {
                Console.SetError(error);
            }
        }

        [Fact]
        public void TabletActiveResumesIdleTrackingAndInputWhilePlayingDropsPcLink()
        {
            using (var tablet = Connect())
            {
                screenSaver.IsScreenSaverEnabled = true;
                tablet.Send("screen_saver: Active");
                Wait.Until(() => screenSaver.IsScreenSaverEnabled == false);
            }

            callback.WaitFor("OnTcpDisconnected");
            using (var tablet = Connect(pcLink: true))
            {
                tablet.Send("playback_status: Playing");
                Wait.Until(() => screenSaver.PlaybackStatus == PlaybackStatus.Playing);
                Machine.Set("input.lastInputTime", 1234);
                Assert.Equal("DISCONNECT", tablet.Next());
                callback.WaitFor("OnTcpDisconnected", 2);
            }
        }

        [Fact]
        public void IdlePcLocksAndRunsScreenSaverAsSetAndInputWakesTablet()
        {
            using (var tablet = Connect())
            {
                Machine.Set("screenSaver", new { active = true, timeoutSeconds = 5, secure = false, running = false });
                Machine.Set("lock", new { enabled = true, locked = false });
                Wait.Until(() => screenSaver.ScreenOffTime == TimeSpan.FromSeconds(5));
                Wait.Until(() => Machine.Get<bool>("screenSaver.running") && Machine.Get<bool>("lock.locked"), 25);

                Machine.Set("input.lastInputTime", 5678);
                Assert.Equal("POST_REQUEST screen_saver: Active", tablet.Next());
            }
        }

        /// <summary>
        /// Screen-off time: the shorter of the power plan's and the active screen saver's, each capped
        /// at 60 minutes, 0 = never. Sleep: the plan's, 0 = never (60 days).
        /// </summary>
        [Theory]
        [InlineData(15, true, 600, 30, 10, 30)]
        [InlineData(0, false, 60, 0, 60, 86400)]
        [InlineData(90, true, 0, 120, 60, 120)]
        [InlineData(5, true, 7200, 30, 5, 30)]
        [InlineData(20, false, 60, 30, 20, 30)]
        public void TimesFollowThePowerPlanAndScreenSaver(int screenOff, bool saverActive, int saverSeconds, int sleep, int expectedScreenOff, int expectedSleep)
        {
            Machine.Set("power", new { screenOffMinutes = screenOff, sleepMinutes = sleep });
            Machine.Set("screenSaver", new { active = saverActive, timeoutSeconds = saverSeconds, secure = false });

            screenSaver.PowerManager_PowerTimeChanged(null, default(Power.PowerManager.POWER_CURRENT_TIME));

            Assert.Equal(TimeSpan.FromMinutes(expectedScreenOff), screenSaver.ScreenOffTime);
            Assert.Equal(TimeSpan.FromMinutes(expectedSleep), screenSaver.SleepTime);
        }

        [Fact]
        public void PacketsRoundTripAndAreFramedByContentLength()
        {
            string packet = new RtspPacket(MethodType.PostRequest, new ScreenSaverBody(ScreenSaverState.Inactive)).ToPacket();
            Assert.Equal("POST_REQUEST * RTSP/1.0\r\nContent-Length: 24\r\n\r\nscreen_saver: Inactive\r\n", packet);
            Assert.Equal(packet, new RtspPacket(packet).ToPacket());
            Assert.Equal(DisplayOrientation.PortraitFlipped, ((RotationBody)new RtspPacket("USE_EVENT * RTSP/1.0\nContent-Length: 14\n\nrotation: 270\n").Body).Degree);
            Assert.True(((MccBody)new RtspPacket("POST_REQUEST * RTSP/1.0\r\nContent-Length: 11\r\n\r\nmcc: true\r\n").Body).IsMcc);
            Assert.Null(new RtspPacket("POST_REQUEST * RTSP/1.0\r\nContent-Length: 15\r\n\r\nrotation: up\r\n").Body);
            Assert.Null(new RtspPacket("DISCONNECT * RTSP/1.0\r\nContent-Length: 0\r\n\r\n").Body);

            string name = new RtspPacket(MethodType.UseEvent, new DeviceNameBody("Café")).ToPacket();
            string playing = "POST_REQUEST * RTSP/1.0\r\nContent-Length: 27\r\n\r\nplayback_status: NotPlaying\r\n";
            var data = new List<byte>(Encoding.UTF8.GetBytes(name + playing + "REQUEST * RTSP/1.0\r\nContent"));
            Assert.Equal(name, TcpServer.TakePacket(data));
            Assert.Equal(PlaybackStatus.NotPlaying, ((PlaybackStatusBody)new RtspPacket(TcpServer.TakePacket(data)).Body).Status);
            Assert.Null(TcpServer.TakePacket(data));
            data.AddRange(Encoding.UTF8.GetBytes("-Length: 0\r\n\r\n"));
            Assert.Equal("REQUEST * RTSP/1.0\r\nContent-Length: 0\r\n\r\n", TcpServer.TakePacket(data));
        }
    }
}
