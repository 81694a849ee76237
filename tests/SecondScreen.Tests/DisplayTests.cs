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
        readonly RecordingCallback callback = new RecordingCallback();
        readonly TextWriter stderr = Console.Error;
        readonly StringWriter log = new StringWriter();

        public DisplayTests()
        {
            Console.SetError(TextWriter.Synchronized(log));

            // Start disconnected, with only the PC's own display.
            SetDisplays(false);
            Wait.Until(() => device.SecondScreenState != ConnectionState.Connected);
            device.DesktopCallback = callback;
        }

        public void Dispose()
        {
            Console.SetError(stderr); File.WriteAllText("/tmp/display-test-" + Guid.NewGuid() + ".log", log.ToString());
        }

        bool TipsShown => log.ToString().Contains("[stand-in] toast: Second Screen");

        /// <summary>Puts the tablet's display on the machine (or takes it off) and reports the change as Windows does.</summary>
        void SetDisplays(bool tablet, string mode = "Extended")
        {
            var displays = new JArray(Machine.Get<JArray>("displays").First(x => !(bool)x["isMiracast"]));
            if (tablet)
            {
                displays.Add(JObject.FromObject(new { deviceName = @"\\.\DISPLAY2", monitorDevicePath = @"\\?\DISPLAY#QVLT001#1&2&0&UID1#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}", width = 1600, height = 2560, orientation = 90, isMiracast = true, isSecondScreen = true, remoteDeviceId = TabletId, remoteDeviceName = "Quavilor Tab S1" }));
            }

            Machine.Set("displayMode", mode);
            Machine.Set("displays", displays);
            Machine.Set("wifiDirect.inUse", tablet);
            device.SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
        }

        [Fact]
        public void DisplayChangeConnectsOnceWithTheDisplaysAndStartsTheService()
        {
            SetDisplays(true);
            SetDisplays(true);

            var connected = callback.WaitFor("OnConnected").Single();
            Assert.Equal(new object[] { TabletId, "Quavilor Tab S1", (int)SecondScreenConnectionType.Miracast }, connected.Take(3));
            var tablet = JArray.Parse((string)connected[3]).Single(x => (bool)x["IsSecondScreen"]);
            Assert.Equal("Quavilor Tab S1", (string)tablet["MonitorName"]);
            Assert.Equal((int)DisplayOrientation.Portrait, (int)tablet["Orientation"]);
            Assert.Equal(DisplayOrientation.Portrait, ScreenSaver.Current.CurrentDisplayOrientation);
            Assert.Contains("Quavilor Tab S1", (string)callback.WaitFor("OnDisplaySettingsChanged", 2).Last()[0]);
            Assert.True(device.IsSecondScreenConnected());
            Wait.Until(() => Stubs.Services.SecondScreenWindowsService.IsRunning);

            device.UpdateConnected();
            device.UpdateConnecting();
            Assert.Equal(2, callback.Calls("OnConnected").Count);
            Assert.Empty(callback.Calls("OnConnecting"));
        }

        [Fact]
        public void DefaultAudioIsRestoredAfterWindowsSwitchedItToTheTablet()
        {
            // Only a device never connected before has its audio restored.
            string settings = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "settings.json");
            var json = JObject.Parse(File.ReadAllText(settings));
            json.Remove("DefaultSettingsSetDeviceIds");
            File.WriteAllText(settings, json.ToString());
            SecondScreenSettings.IsUsbEnabled = false;
            string speakers = Machine.Get<string>("audio.defaultRenderDeviceId");

            device.Init();
            device.StartSecondScreen(TabletId, null, (int)SecondScreenConnectionType.Miracast, false);

            callback.WaitFor("OnConnected", 1, 20);
            Wait.Until(() => log.ToString().Contains("[stand-in] SetDefaultEndpoint " + speakers));
            Assert.Equal(speakers, Machine.Get<string>("audio.defaultRenderDeviceId"));
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(2, false)]
        public async Task DisconnectEndsTheProjectionThenShowsTipsForAConnectionMadeOutsideTheApp(int inAppConnections, bool tips)
        {
            SecondScreenSettings.ConnectionWithoutQuavilorAccountCount = inAppConnections;
            SetDisplays(true);
            callback.WaitFor("OnConnected");

            await device.Disconnect();
            Wait.Until(() => !Machine.Get<bool>("wifiDirect.inUse"));
            device.SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);

            callback.WaitFor("OnDisconnected");
            Assert.DoesNotContain(Machine.Get<JArray>("displays"), x => (bool)x["isMiracast"]);
            Assert.Equal(tips, TipsShown);
            Assert.Contains("DisconnectedEvent = DisconnectClicked", log.ToString());
        }

        [Fact]
        public async Task LocalPcConnectionKeepsSecondScreenOnlyAndShowsNoTips()
        {
            SecondScreenSettings.ConnectionWithoutQuavilorAccountCount = 0;
            device.StartSecondScreen(TabletId, "Quavilor PC", (int)SecondScreenConnectionType.LocalPc, false);
            SetDisplays(true);
            callback.WaitFor("OnConnected");
            Assert.Equal("SecondScreenOnly", Machine.Get<string>("displayMode"));

            // Windows may fall back to another topology; the next display change restores it.
            SetDisplays(true, "Extended");
            Wait.Until(() => Machine.Get<string>("displayMode") == "SecondScreenOnly");

            await device.Disconnect(true);
            Wait.Until(() => !Machine.Get<bool>("wifiDirect.inUse"));
            device.SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            callback.WaitFor("OnDisconnected");
            Assert.Equal(1, SecondScreenSettings.ConnectionWithoutQuavilorAccountCount);
            Assert.False(TipsShown);
        }
    }
}
