/*
 * Drives ProjectionDevice through display-setting changes without a real system event. SetDisplays
 * rewrites the machine's display list, keeping display 0 and optionally adding a Miracast tablet.
 * It also sets Extended mode and the Wi-Fi Direct flag, then calls the device's
 * DisplaySettingsChanged handler directly. Each test redirects standard error into a StringWriter
 * and restores it in Dispose, so log lines such as toasts, audio endpoint changes and disconnect
 * reasons can be checked. The tests cover connection reporting, default audio restore, exclusive
 * runs, disconnect tips and LocalPc display mode.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Quavilor.SecondScreen.Device;
using Quavilor.SecondScreen.Display;
using Quavilor.SecondScreen.Message;
using Quavilor.SecondScreen.Projection;
using Quavilor.SecondScreen.Settings;
using Stubs;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    public class DisplayTests : IDisposable
    {
        const string TabletId = @"\\?\DISPLAYMIRRORING#WiFiDirect#fa:12:34:56:78:01";
        readonly ProjectionDevice device = ProjectionDevice.Current;
        readonly RecordingCallback callback = TestSupport.Reset();
        readonly TextWriter stderr = Console.Error;
        readonly StringWriter log = new StringWriter();

        /// <summary>
        /// The writer is synchronized because the program logs from other threads while the test
        /// reads the text.
        /// </summary>
        public DisplayTests() => Console.SetError(TextWriter.Synchronized(log));

        public void Dispose()
        {
            Console.SetError(stderr);
        }

        /// <summary>
        /// The log's toast line is the only sign the tests use that tips were shown.
        /// </summary>
        bool TipsShown => log.ToString().Contains("toast: Second Screen");

        void SetDisplays(bool tablet)
        {
            // Only display 0 is copied over, so any second display from an earlier call is
            // dropped.
            var displays = new JArray(Machine.Get("displays[0]"));
            if (tablet)
            {
                displays.Add(JObject.FromObject(new { deviceName = @"\\.\DISPLAY2", width = 1600, height = 2560, orientation = 90, isMiracast = true, isSecondScreen = true, remoteDeviceId = TabletId, remoteDeviceName = "Quavilor Tab S1" }));
            }

            Machine.Set("displayMode", "Extended");
            Machine.Set("displays", displays);
            Machine.Set("wifiDirect.inUse", tablet);
            // This is called directly, with a null sender, in place of the system event.
            device.SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
        }

        [Fact]
        public void DisplayChangeConnectsOnceAndStartsService()
        {
            // Two identical changes must give a single OnConnected. Single fails if the second
            // change reported the connection again.
            SetDisplays(true);
            SetDisplays(true);

            var connected = callback.WaitFor("OnConnected").Single();
            Assert.Equal(new object[] { TabletId, "Quavilor Tab S1", (int)SecondScreenConnectionType.Miracast }, connected.Take(3));
            var tablet = JArray.Parse((string)connected[3]).Single(x => (bool)x["IsSecondScreen"]);
            Assert.Equal("Quavilor Tab S1", (string)tablet["MonitorName"]);
            Assert.Equal(DisplayOrientation.Portrait, ScreenSaver.Current.CurrentDisplayOrientation);
            // Two OnDisplaySettingsChanged calls are expected, one for each SetDisplays.
            callback.WaitFor("OnDisplaySettingsChanged", 2);
            Assert.True(device.IsSecondScreenConnected());
            Wait.Until(() => Stubs.Services.SecondScreenWindowsService.IsRunning);

            // Once connected, UpdateConnected sends OnConnected again, bringing the count to 2,
            // while UpdateConnecting sends nothing.
            device.UpdateConnected();
            device.UpdateConnecting();
            Assert.Equal(2, callback.Calls("OnConnected").Count);
            Assert.Empty(callback.Calls("OnConnecting"));
        }

        [Fact]
        public void DefaultAudioRestoredAfterWindowsSwitchedIt()
        {
            // Only for a device never connected before.
            string settings = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "settings.json");
            // Removing DefaultSettingsSetDeviceIds from settings.json makes the tablet count as
            // never connected before, which this behaviour needs.
            var json = JObject.Parse(File.ReadAllText(settings));
            json.Remove("DefaultSettingsSetDeviceIds");
            File.WriteAllText(settings, json.ToString());
            string speakers = "{0.0.0.00000000}.{speakers}";

            device.StartSecondScreen(TabletId, null, (int)SecondScreenConnectionType.Miracast, false);

            callback.WaitFor("OnConnected", 1, 20);
            // The log must show the default endpoint being set back to the speakers, and the
            // machine's default render device must match.
            Wait.Until(() => log.ToString().Contains("[stand-in] SetDefaultEndpoint " + speakers));
            Assert.Equal(speakers, Machine.Get<string>("audio.defaultRenderDeviceId"));
        }

        [Fact]
        public void ExclusiveRunDroppedWhileMultiControlHoldsMedia()
        {
            // The MultiControl package is added and its media marked connected. An exclusive-run
            // start then completes without connecting: MultiControlState is Connected,
            // SecondScreenState is Disconnected, and no OnConnecting is recorded.
            Machine.Set("packages", new JArray(Machine.Get<JArray>("packages")) { "QUAVILORELECTRONICSCoLtd.MultiControl_wyx1vj98g3asy" });
            Machine.Set("multiControl.mediaConnected", true);
            device.StartSecondScreen(TabletId, "Quavilor Tab S1", (int)SecondScreenConnectionType.Miracast, true);
            Assert.Equal(ConnectionState.Connected, device.MultiControlState);
            Assert.Equal(ConnectionState.Disconnected, device.SecondScreenState);
            Assert.Empty(callback.Calls("OnConnecting"));
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(2, false)]
        public async Task DisconnectThenTipsForConnectionMadeOutsideTheApp(int inAppConnections, bool tips)
        {
            // With 0 in-app connections the tips are shown after disconnecting; with 2 they are
            // not.
            SecondScreenSettings.ConnectionWithoutQuavilorAccountCount = inAppConnections;
            SetDisplays(true);
            callback.WaitFor("OnConnected");

            // The release of Wi-Fi Direct is awaited first, so that the following display change
            // finds no tablet in use and produces OnDisconnected.
            await device.Disconnect();
            Wait.Until(() => !Machine.Get<bool>("wifiDirect.inUse"));
            device.SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);

            callback.WaitFor("OnDisconnected");
            Assert.Equal(tips, TipsShown);
            // The disconnect reason appears in the log.
            Wait.Until(() => log.ToString().Contains("DisconnectedEvent = DisconnectClicked"));
        }

        [Fact]
        public async Task LocalPcKeepsSecondScreenOnlyAndShowsNoTips()
        {
            SecondScreenSettings.ConnectionWithoutQuavilorAccountCount = 0;
            device.StartSecondScreen(TabletId, "Quavilor PC", (int)SecondScreenConnectionType.LocalPc, false);
            SetDisplays(true);
            callback.WaitFor("OnConnected");
            // A LocalPc connection forces SecondScreenOnly, and a later change that resets the
            // mode to Extended is undone again.
            Assert.Equal("SecondScreenOnly", Machine.Get<string>("displayMode"));

            // Back to Extended: the next display change restores it.
            SetDisplays(true);
            Wait.Until(() => Machine.Get<string>("displayMode") == "SecondScreenOnly");

            // The count of connections made without an account goes from 0 to 1 after this LocalPc
            // connection. Even so, no tips are shown, which is unlike the Miracast case with a
            // count of 0.
            await device.Disconnect(true);
            Wait.Until(() => !Machine.Get<bool>("wifiDirect.inUse"));
            device.SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            callback.WaitFor("OnDisconnected");
            Assert.Equal(1, SecondScreenSettings.ConnectionWithoutQuavilorAccountCount);
            Assert.False(TipsShown);
        }
    }
}
