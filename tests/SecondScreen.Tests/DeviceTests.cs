/*
 * Exercises ProjectionDevice.Current against machine state written through Machine. The tests
 * cover id conversion, startup values, the Miracast sink watcher, connecting to paired and newly
 * paired sinks, USB connections, local PC connections, repeated projection failures and the
 * Bluetooth LMP version. Each instance gets its RecordingCallback from TestSupport.Reset. WaitFor
 * takes a callback name, an optional count and an optional limit, and returns the recorded
 * argument arrays in order. Machine.Set changes the state the program reads, and the program
 * reports those changes back as callbacks.
 */
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Quavilor.SecondScreen.Device;
using Quavilor.SecondScreen.Projection;
using Quavilor.SecondScreen.Settings;
using Stubs;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    public class DeviceTests
    {
        /// <summary>The shipped sinks' id without its last digit: 1 is the USB tablet (already paired), 2 needs a new pairing.</summary>
        const string Tab = "\\\\?\\DISPLAYMIRRORING#WiFiDirect#fa:12:34:56:78:0";

        static ProjectionDevice Pd => ProjectionDevice.Current;

        /// <summary>
        /// xUnit creates a new class instance for each test method, so this initializer runs once
        /// per test.
        /// </summary>
        readonly RecordingCallback callback = TestSupport.Reset();

        [Fact]
        public void ConvertsIds()
        {
            // Three inputs must map to the same MCF id: the Miracast id, the bare MAC in upper
            // case, and an id that is already converted. So the conversion ignores the MAC's case
            // and leaves a converted id unchanged.
            Assert.Equal("fa:12:34:56:78:01", DeviceIdConverter.ConvertMiracastIdToP2PId(Tab + "1"));
            Assert.Equal("7738e8e0", DeviceIdConverter.ConvertMiracastIdToMcfId(Tab + "1"));
            Assert.Equal("7738e8e0", DeviceIdConverter.GetMacAddressHashCodeId("FA:12:34:56:78:01"));
            Assert.Equal("7738e8e0", DeviceIdConverter.ConvertMiracastIdToMcfId("7738e8e0"));
        }

        [Fact]
        public void InitReadsLocalIdAndNameAndFollowsHotspot()
        {
            // on is the opposite of the current hotspot setting. The wait confirms the device has
            // picked up the current value before the flip, so the later callback reflects the
            // change and not startup.
            bool on = !Machine.Get<bool>("mobileHotspot.on");
            Assert.Equal("a097f688", Pd.LocalDeviceId);
            Wait.Until(() => SecondScreenSettings.LocalDeviceName == "QUAVILOR-PC");
            Wait.Until(() => Pd.IsMobileHotspotOn != on);

            Machine.Set("mobileHotspot.on", on);
            // Last() takes the most recent notification, in case more than one was recorded.
            Assert.Equal(on, callback.WaitFor("OnMobileHotspotStateChanged").Last()[0]);
        }

        [Fact]
        public void WatcherReportsSinksAndTheirChanges()
        {
            Pd.StartMiracastDeviceWatcher();
            callback.WaitFor("OnDeviceEnumerationCompleted");
            // Both shipped sinks must be reported, in the same order as the machine's list.
            Assert.Equal(new[] { Tab + "1", Tab + "2" }, callback.Calls("OnDeviceAdded").Select(x => x[0]));

            // A single write of the list makes three changes: sink 1 is removed, sink 2 is
            // renamed, and a copy of sink 1 is added under the id ending in 3. The count of 3 for
            // OnDeviceAdded includes the two initial additions.
            var sinks = (JArray)Machine.Get("miracastSinks");
            sinks[1]["name"] = "Renamed";
            var added = (JObject)sinks[0].DeepClone();
            added["id"] = Tab + "3";
            sinks.RemoveAt(0);
            sinks.Add(added);
            Machine.Set("miracastSinks", sinks);
            Assert.Equal(Tab + "1", callback.WaitFor("OnDeviceRemoved")[0][0]);
            Assert.Equal("Renamed", callback.WaitFor("OnDeviceUpdated")[0][1]);
            Assert.Equal(Tab + "3", callback.WaitFor("OnDeviceAdded", 3)[2][0]);
        }

        [Fact]
        public void ProjectsAtOnceToAnAlreadyPairedSink()
        {
            Pd.StartSecondScreen(Tab + "1", "", 0, false);
            // In the connected arguments, index 1 is the sink name, index 3 is a JSON display list
            // with the second screen marked, and index 4 is the USB flag, false here.
            Assert.Equal(Tab + "1", callback.WaitFor("OnConnecting")[0][0]);
            var connected = callback.WaitFor("OnConnected", 1, 5)[0];
            Assert.Equal("Quavilor Tab S1", connected[1]);
            Assert.Contains("\"IsSecondScreen\":true", (string)connected[3]);
            Assert.Equal(false, connected[4]);
        }

        [Fact]
        public void ConnectsOverUsbWhenEnabled()
        {
            // With USB enabled, the USB flag comes back true and Wi-Fi Direct stays unused.
            SecondScreenSettings.IsUsbEnabled = true;
            Pd.StartSecondScreen(Tab + "1", "", 0, false);
            Assert.Equal(true, callback.WaitFor("OnConnected")[0][4]);
            Assert.False(Machine.Get<bool>("wifiDirect.inUse"));
        }

        [Fact]
        public void LocalPcCancelsOrConnectsAfterNewPairingAsSecondScreenOnly()
        {
            // The id ending in 9 matches no shipped sink. Cancelling ends this first attempt with
            // the reason "Canceled".
            Pd.StartSecondScreen(Tab + "9", "Gone", 2, false);
            Pd.CancelLocalPcConnection();
            Assert.Equal("Canceled", callback.WaitFor("OnProjectionFailed")[0][0]);

            // This second attempt uses sink 2, which needs a new pairing. No OnConnected may
            // arrive within 4 s. When it does arrive, it has connection type 2, and the display
            // mode has been switched to SecondScreenOnly.
            Pd.ProcessLocalPcConnection("7738e8e1", new SecondScreenDevice(Tab + "2", "Quavilor Tab S2", SecondScreenConnectionType.LocalPc));
            callback.WaitFor("OnConnecting", 2);
            Thread.Sleep(4000);
            Assert.Empty(callback.Calls("OnConnected"));
            Assert.Equal(2, callback.WaitFor("OnConnected")[0][2]);
            Assert.Equal("SecondScreenOnly", Machine.Get<string>("displayMode"));
        }

        /// <summary>Two E_FAILs: the first is retried, the second is left to the 25 s timeout, which undoes the new pairing.</summary>
        [Fact]
        public void ProjectionFailingTwiceFailsAfterTimeoutAndUnpairs()
        {
            // Three failures are queued, and 1 must remain at the end, so exactly two attempts
            // were made: the first failed and was retried, and the second failed and was left to
            // the timeout. That timeout reports an empty reason.
            Machine.Set("miracastSinks[1].projectionFailures", 3);
            Pd.StartSecondScreen(Tab + "2", "", 0, false);
            Assert.Equal("", callback.WaitFor("OnProjectionFailed", 1, 30)[0][0]);
            Wait.Until(() => Machine.Get<string>("miracastSinks[1].pairing") == "Paired");
            Assert.Equal(1, Machine.Get<int>("miracastSinks[1].projectionFailures"));
            Assert.Empty(callback.Calls("OnConnected"));
        }

        [Fact]
        public void UpdatesLocalBluetoothLmpVersion()
        {
            Machine.Set("computer.bluetoothLmpVersion", 12);
            Pd.UpdateLocalBluetoothLmpVersion();
            Assert.Equal(12, SecondScreenSettings.LocalBluetoothLmpVersion);

            // A null LMP version on the machine is stored as -1.
            Machine.Set("computer.bluetoothLmpVersion", null);
            Pd.UpdateLocalBluetoothLmpVersion();
            Assert.Equal(-1, SecondScreenSettings.LocalBluetoothLmpVersion);
        }
    }
}
