/*
 * Tests phone connections through McfManager. Each instance subscribes to MessageSent and records
 * every outgoing message, so tests can check the requests sent: a CheckPackageRequest first, then
 * start and stop intents. SetPhone puts one phone into the machine's mcfPhones with the reason its
 * start reply carries and its package version. ConnectMcf starts a connection with type 1 and
 * waits until the phone's P2P id is selected or the attempt has failed. The tests cover discovery,
 * projection to a phone's sink, a signed-in Wi-Fi connect, and which reply reasons keep an attempt
 * or end it.
 */
using Quavilor.SecondScreen.MCF;
using Quavilor.SecondScreen.MCF.Message;
using Quavilor.SecondScreen.Projection;
using Stubs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    public class McfTests : IDisposable
    {
        // A phone with no Miracast sink, so only its MCF replies matter.
        const string PhoneId = "0000feed";
        const string PhoneP2PId = "fa:12:34:56:78:99";

        readonly RecordingCallback callback = TestSupport.Reset();
        readonly List<IMessage> sent = new List<IMessage>();

        /// <summary>
        /// McfManager.Current is shared, so Dispose must unsubscribe. Otherwise later tests would
        /// keep adding to this instance's list.
        /// </summary>
        public McfTests() => McfManager.Current.MessageSent += Current_MessageSent;

        public void Dispose() => McfManager.Current.MessageSent -= Current_MessageSent;

        void Current_MessageSent(object sender, MessageSentEventArgs e)
        {
            // The event can fire on other threads, so every access to sent is guarded by a lock on
            // the list.
            lock (sent)
            {
                sent.Add(e.Message);
            }
        }

        List<StartIntentRequest> Intents(string type)
        {
            lock (sent)
            {
                // Intents are told apart by the type in their extra data, such as "start" or
                // "stop".
                return sent.OfType<StartIntentRequest>().Where(x => x.GetExtraDataReason().Type == type).ToList();
            }
        }

        void SetPhone(string reason, long version)
        {
            Machine.Set("mcfPhones", new[] { new { mcfId = PhoneId, p2pId = PhoneP2PId, name = "Test phone", packageVersion = version, reason } });
        }

        /// <summary>Connects with the Mcf type; returns once the phone's start reply was handled.</summary>
        void ConnectMcf(string reason, long version = 1)
        {
            SetPhone(reason, version);
            ProjectionDevice.Current.StartSecondScreen(PhoneId, "Test phone", 1, false);
            // The wait ends on success or on failure. The extra 300 ms lets the handling of the
            // start reply finish before the caller asserts.
            Wait.Until(() => ProjectionDevice.Current.SelectedP2PDeviceId == PhoneP2PId || callback.Calls("OnProjectionFailed").Any());
            Thread.Sleep(300);
        }

        [Fact]
        public void StartMcfDiscovery_ReportsPhonesUntilStopped()
        {
            SetPhone("Success", 1);

            ProjectionDevice.Current.StartMcfDiscovery();
            var added = callback.WaitFor("OnDeviceAdded");
            Assert.Equal(new object[] { PhoneId, "Test phone", 1 }, added[0]);
            Assert.True(McfManager.Current.IsDiscovering);

            ProjectionDevice.Current.StopMcfDiscovery();
            // After discovery stops, giving the phone a new id must not add a device, so
            // OnDeviceAdded stays at one call.
            Machine.Set("mcfPhones[0].mcfId", "0000beef");
            Thread.Sleep(500);
            Assert.Single(callback.Calls("OnDeviceAdded"));
        }

        [Fact]
        public async Task McfConnect_ProjectsThePhonesSink()
        {
            const string sinkMac = "fa:12:34:56:78:01";
            // The sink's MAC is the phone's p2pId, and "7738e8e0" is the MCF id that DeviceTests
            // shows for that MAC, so connecting through the phone projects to this sink.
            Machine.Set("miracastSinks", new[] { new { id = @"\\?\DISPLAYMIRRORING#WiFiDirect#" + sinkMac, name = "Sink", pairing = "Paired", usbSupported = false, secondScreen = true, width = 2560, height = 1600 } });
            Machine.Set("mcfPhones", new[] { new { mcfId = "7738e8e0", p2pId = sinkMac, name = "Phone", packageVersion = 2, reason = "Success" } });

            ProjectionDevice.Current.StartSecondScreen("7738e8e0", "Phone", 1, false);

            var connected = callback.WaitFor("OnConnected", 1, 20);
            // The first argument is the phone's MCF id, not the sink's id, and the connection type
            // stays 1.
            Assert.Equal(new object[] { "7738e8e0", 1 }, new[] { connected[0][0], connected[0][2] });
            Assert.IsType<CheckPackageRequest>(sent[0]);
            Assert.Single(Intents("start"));
            await ProjectionDevice.Current.Disconnect(true);
            callback.WaitFor("OnDisconnected");
        }

        [Fact]
        public void WifiConnect_SignedIn_FindsPhoneByMcfIdAndChecksPackage()
        {
            SetPhone("Success", 1);
            ProjectionDevice.Current.SignedInStatus = true;
            ProjectionDevice.Current.StartSecondScreen(PhoneId, "Test phone", 3, false);
            Wait.Until(() => ProjectionDevice.Current.SelectedP2PDeviceId == PhoneP2PId);
            lock (sent)
            {
                Assert.IsType<CheckPackageRequest>(sent[0]);
            }
        }

        [Theory]
        [InlineData("Success", false)]
        [InlineData("", false)]
        [InlineData("TODO", false)]
        [InlineData("SecondScreenInUse", true)]
        public void StartReply_IgnoredReason_KeepsAttempt(string reason, bool isTcpConnected)
        {
            // IsTcpConnected is set through reflection. SecondScreenInUse is ignored only while it
            // is true. Success, an empty reason and an unknown reason are ignored in every case.
            typeof(ScreenSaver).GetProperty("IsTcpConnected").SetValue(ScreenSaver.Current, isTcpConnected);
            ConnectMcf(reason);
            Assert.Empty(callback.Calls("OnProjectionFailed"));
            Assert.Equal(PhoneP2PId, ProjectionDevice.Current.SelectedP2PDeviceId);
        }

        [Theory]
        [InlineData("Canceled", 1)]
        [InlineData("SecondScreenInUse", 1)]
        [InlineData("NotSupported", 0)]
        public void StartReply_FailureReason_FailsWithOneStopIntentInTheVersionsForm(string reason, long version)
        {
            ConnectMcf(reason, version);

            // Each failure reason is reported as the single argument, and IsCanceled is set only
            // for "Canceled".
            Assert.Equal(new object[] { reason }, Assert.Single(callback.WaitFor("OnProjectionFailed")));
            Assert.Equal(reason == "Canceled", ProjectionDevice.Current.IsCanceled);
            Wait.Until(() => Intents("stop").Any());
            Thread.Sleep(300);
            // A package version of 0 selects SecondScreenAction, and any other version selects
            // NewSecondScreenAction. Exactly one start and one stop intent must be sent, both in
            // that form.
            var form = version == 0 ? StartIntentRequest.SecondScreenAction : StartIntentRequest.NewSecondScreenAction;
            Assert.Equal(form, Assert.Single(Intents("start")).Action);
            Assert.Equal(form, Assert.Single(Intents("stop")).Action);
        }
    }
}
