using Newtonsoft.Json.Linq;
using Quavilor.SecondScreen.AppService;
using Quavilor.SecondScreen.Message;
using Quavilor.SecondScreen.Projection;
using Quavilor.SecondScreen.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

// The services are process-wide singletons over one machine file, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quavilor.SecondScreen.Tests
{
    /// <summary>
    /// Records each callback the services make, as the UI app would receive it.
    /// </summary>
    class RecordingCallback : ISecondScreenDesktopCallback
    {
        readonly List<Tuple<string, object[]>> calls = new List<Tuple<string, object[]>>();

        public List<object[]> Calls(string method)
        {
            lock (calls)
            {
                return calls.Where(x => x.Item1 == method).Select(x => x.Item2).ToList();
            }
        }

        /// <summary>Waits until the method has been called at least count times.</summary>
        public List<object[]> WaitFor(string method, int count = 1, int timeoutSeconds = 10)
        {
            Wait.Until(() => Calls(method).Count >= count, timeoutSeconds);
            return Calls(method);
        }

        void Record(object[] args, [CallerMemberName] string method = "")
        {
            lock (calls)
            {
                calls.Add(Tuple.Create(method, args));
            }
        }

        public void OnIpcResponseUpdated(int ipcType, string data) => Record(new object[] { ipcType, data });
        public void OnWallpaperSettingsChanged(int type, int backgroundColor) => Record(new object[] { type, backgroundColor });
        public void OnDeviceAdded(string id, string name, int type) => Record(new object[] { id, name, type });
        public void OnDeviceRemoved(string id, string name, int type) => Record(new object[] { id, name, type });
        public void OnDeviceUpdated(string id, string name, int type) => Record(new object[] { id, name, type });
        public void OnDeviceEnumerationCompleted(int result) => Record(new object[] { result });
        public void OnMobileHotspotStateChanged(bool isOn) => Record(new object[] { isOn });
        public void OnProjectionFailed(string reason) => Record(new object[] { reason });
        public void OnConnecting(string id, string name, int type) => Record(new object[] { id, name, type });
        public void OnConnected(string id, string name, int type, string displaysJson, bool isUsb) => Record(new object[] { id, name, type, displaysJson, isUsb });
        public void OnDisconnected() => Record(new object[0]);
        public void OnUibcSettingsChanged(bool isUibcEnabled) => Record(new object[] { isUibcEnabled });
        public void OnDisplaySettingsChanged(string displaysJson) => Record(new object[] { displaysJson });
        public void OnTcpConnected() => Record(new object[0]);
        public void OnTcpDisconnected() => Record(new object[0]);
        public void OnMccStatusUpdated(bool isMcc) => Record(new object[] { isMcc });
    }

    static class TestSupport
    {
        public static readonly JObject Shipped = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine.json")));
        static DateTime sinksChanged;

        // After a new pairing (sinks change) ProjectionDevice waits 6 s, then projects if any
        // attempt runs: Reset waits it out.
        static TestSupport() => Stubs.Machine.Changed += (sender, part) => sinksChanged = part == "miracastSinks" ? DateTime.Now : sinksChanged;

        /// <summary>
        /// Called by each test class's constructor: ends what an earlier test left, lets it run out,
        /// restores the shipped machine file and settings; returns a new callback on ProjectionDevice.
        /// </summary>
        public static RecordingCallback Reset()
        {
            var device = ProjectionDevice.Current;
            DateTime settled = sinksChanged.AddSeconds(6.5);
            NearbyDevicesService.Current.Process(1, "{\"action\":\"Deregister\"}");
            var disconnected = new ManualResetEventSlim();
            EventHandler<EventArgs> handler = (sender, e) => disconnected.Set();
            device.Disconnected += handler;
            if (device.SecondScreenState == ConnectionState.Connected)
            {
                device.Disconnect(true).Wait();
                Assert.True(disconnected.Wait(10000));
            }

            device.Disconnected -= handler;
            device.CancelLocalPcConnection();
            device.StopMiracastDeviceWatcher();
            device.StopMcfDiscovery();
            ScreenSaver.Current.DisconnectTcp().Wait();
            Thread.Sleep(300);
            Wait.Until(() => DateTime.Now > settled);
            File.WriteAllText(Stubs.Machine.FilePath, Shipped.ToString());
            Stubs.Machine.Check();
            sinksChanged = DateTime.MinValue;
            device.SignedInStatus = SecondScreenSettings.IsUsbEnabled = SecondScreenSettings.IsRotationEnabled = false;
            device.Init();
            // Init's display and hotspot checks end first.
            Thread.Sleep(200);
            Wait.Until(() => device.SecondScreenState != ConnectionState.Connected && !device.IsMobileHotspotOn);
            SecondScreenService.Current.StopSecondScreenService();
            var callback = new RecordingCallback();
            device.DesktopCallback = callback;
            return callback;
        }
    }

    static class Wait
    {
        /// <summary>Polls the condition until it holds; fails the test when the time runs out.</summary>
        public static void Until(Func<bool> condition, int timeoutSeconds = 10)
        {
            var deadline = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "Timed out waiting");
                Thread.Sleep(50);
            }
        }
    }
}
