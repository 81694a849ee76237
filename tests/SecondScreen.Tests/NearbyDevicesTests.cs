/*
 * Tests NearbyDevicesService's IPC handling. Send passes an IPC type and a JSON body holding
 * deviceId and action to Process. It then reads the service's answer from OnIpcResponseUpdated,
 * which must already be recorded when Process returns. Notifications to the other app are not
 * callbacks: they are log lines for launched notify URIs, read from standard error, which each
 * test redirects into a synchronized writer. The IPC types used are 1 register, 4 device state, 5
 * all devices, 6 connect, 7 disconnect, 8 app version and 9 switch device. Types 2, 3 and 42 get a
 * plain success.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quavilor.SecondScreen.NearbyDevices;
using Quavilor.SecondScreen.Projection;
using Stubs;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    // Shipped phones: A answers Success, B SecondScreenInUse. Notifications come from the log.
    public class NearbyDevicesTests : IDisposable
    {
        /// <summary>
        /// The phone ids come from the shipped machine data. Phone A answers Success and phone B
        /// answers SecondScreenInUse.
        /// </summary>
        static readonly JToken Phones = TestSupport.Shipped["mcfPhones"];
        static readonly string PhoneA = (string)Phones[0]["mcfId"], PhoneB = (string)Phones[1]["mcfId"];

        readonly RecordingCallback callback = TestSupport.Reset();
        readonly StringWriter log = new StringWriter();
        readonly TextWriter logWriter;
        readonly TextWriter originalError = Console.Error;

        NearbyDevicesService Service => NearbyDevicesService.Current;

        public NearbyDevicesTests()
        {
            logWriter = TextWriter.Synchronized(log);
            Console.SetError(logWriter);
            ProjectionDevice.Current.SignedInStatus = true;
            // The service answers through DesktopCallback, so it is pointed at this test's
            // recorder before any request.
            Service.DesktopCallback = callback;
        }

        public void Dispose()
        {
            Console.SetError(originalError);
        }

        JObject Send(int ipcType, string deviceId = null, string action = null)
        {
            // The count taken before the call makes the index select this request's answer. If the
            // answer came later, the index would be out of range.
            int count = callback.Calls("OnIpcResponseUpdated").Count;
            Service.Process(ipcType, JsonConvert.SerializeObject(new { deviceId, action }));
            var call = callback.Calls("OnIpcResponseUpdated")[count];
            Assert.Equal(ipcType, (int)call[0]);
            return JObject.Parse((string)call[1]);
        }

        string[] LaunchedLines(params string[] parts)
        {
            string text;
            lock (logWriter)
            {
                text = log.ToString();
            }

            // Only notify URI launches are kept, and only those that contain every given part.
            // With no parts, every notify launch matches.
            return text.Split('\n').Where(x => x.Contains("launched URI: quavilor-nearbydevices://md/notify?") && parts.All(x.Contains)).ToArray();
        }

        bool Launched(params string[] parts) => LaunchedLines(parts).Any();

        /// <summary>
        /// A device notification is an ipc_type=4 launch whose JSON names the device by Id.
        /// </summary>
        bool Notified(string deviceId, params string[] parts) => Launched(parts.Concat(new[] { "ipc_type=4", "Id\":\"" + deviceId }).ToArray());

        static string State(string state) => "\"connectionState\":\"" + state + "\"";

        void DiscoverPhones()
        {
            Send(5);
            Wait.Until(() => Service.SearchedDevices.Count(x => x.DeviceId == PhoneA || x.DeviceId == PhoneB) == 2);
        }

        /// <summary>
        /// For example, a successful answer gives "Success None".
        /// </summary>
        static string Status(JObject response) => response["statusCode"] + " " + response["reason"];

        [Fact]
        public void RegisterListenerRegistersAndDeregisters()
        {
            Assert.Equal("Success None", Status(Send(1, action: "Register")));
            Assert.True(Service.IsRegistered);
            Assert.Equal("Success None", Status(Send(1, action: "Deregister")));
            Assert.False(Service.IsRegistered);
        }

        [Theory]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(42)]
        public void SettingsAndUnknownTypesAnswerSuccess(int ipcType)
        {
            var response = Send(ipcType);
            // These types answer with statusCode and reason only.
            Assert.Equal(2, response.Count);
            Assert.Equal("Success None", Status(response));
        }

        [Fact]
        public void GetAppVersionAnswersThePackageVersion()
        {
            var v = Windows.ApplicationModel.Package.Current.Id.Version;
            Assert.Equal($"{v.Major}.{v.Minor}.{v.Build}.{v.Revision}", (string)Send(8)["appVersion"]);
        }

        [Fact]
        public void GetAllDeviceStateFailsWithNoneThenListsFoundPhones()
        {
            // With no phones and an empty search list, type 5 fails with FailNotFoundId. Once
            // phones reappear, a type 5 notification listing both is launched without being asked
            // for.
            Machine.Set("mcfPhones", new JArray());
            Service.SearchedDevices.Clear();
            Assert.Equal("Fail FailNotFoundId", Status(Send(5)));

            var phones = Phones.DeepClone();
            phones[0]["name"] = "Tab & Co #1 50%";
            Machine.Set("mcfPhones", phones);
            Wait.Until(() => Launched("ipc_type=5", PhoneA, PhoneB));
            var devices = Send(5)["devices"].Select(x => (string)x["deviceId"]);
            Assert.Equal(new[] { PhoneA, PhoneB }, devices.OrderBy(x => x));

            // The notified list reads back whole from the URI's ipc_data, '&', '#' and '%' included.
            string line = LaunchedLines("ipc_type=5", PhoneB).Last();
            // Uri.Query keeps the percent escapes, so the split on '&' works only because the '&'
            // in the name is encoded inside ipc_data. UnescapeDataString then restores the name.
            string query = new Uri(line.Substring(line.IndexOf("quavilor-nearbydevices:")).Trim()).Query;
            string data = query.Split('&').Single(x => x.StartsWith("ipc_data=")).Substring("ipc_data=".Length);
            Assert.Contains("Tab & Co #1 50%", JObject.Parse(Uri.UnescapeDataString(data))["devices"].Select(x => (string)x["name"]));
        }

        [Fact]
        public void GetDeviceStateFailsForAnUnfoundIdElseGivesTheDevice()
        {
            var response = Send(4, "no-such-id");
            Assert.Equal("Fail FailNotFoundId", Status(response));
            // For an unknown id, device is a JSON null, not a missing key.
            Assert.Equal(JTokenType.Null, response["device"].Type);

            DiscoverPhones();
            Assert.Equal("Disconnected", (string)Send(4, PhoneB)["device"]["connectionState"]);
        }

        [Fact]
        public void ConnectReportsConnectingThenConnectedAndDisconnectReportsDisconnected()
        {
            DiscoverPhones();
            // Connect answers success at once and the state already reads Connecting. Connected is
            // notified later, within 40 s.
            Assert.Equal("Success None", Status(Send(6, PhoneA)));
            Assert.Equal("Connecting", (string)Send(4, PhoneA)["device"]["connectionState"]);
            Wait.Until(() => Notified(PhoneA, State("Connecting")));
            Wait.Until(() => Notified(PhoneA, State("Connected")), 40);

            Assert.Equal("Success None", Status(Send(7)));
            Wait.Until(() => Notified(PhoneA, State("Disconnected")), 20);
        }

        [Fact]
        public void ConnectWhileConnectedFailsAndConnectDisconnectPreSwitchesDevice()
        {
            DiscoverPhones();
            Send(6, PhoneA);
            Wait.Until(() => Notified(PhoneA, State("Connected")), 40);
            // While A is connected, connecting A again and connecting B fail with different
            // reasons. Type 9 instead disconnects A and then connects B.
            Assert.Equal("Fail FailSameAsConnectedDevice", Status(Send(6, PhoneA)));
            Assert.Equal("Fail FailDifferentFromConnectedDevice", Status(Send(6, PhoneB)));

            Assert.Equal("Success None", Status(Send(9, PhoneB)));
            Wait.Until(() => Notified(PhoneA, State("Disconnected")), 20);
            Wait.Until(() => Notified(PhoneB, State("Connecting")), 20);
            // The second phone answers SecondScreenInUse: the attempt ends with that reason.
            Wait.Until(() => Notified(PhoneB, State("Disconnected"), "FailSecondScreenInUse"), 40);
        }

        [Fact]
        public void ConnectFailsWhileTheHotspotIsOn()
        {
            // The wait makes sure the device sees the hotspot as on before connecting. The refusal
            // is both answered and notified for the phone.
            Machine.Set("mobileHotspot.on", true);
            Wait.Until(() => ProjectionDevice.Current.IsMobileHotspotOn);
            Assert.Equal("Fail FailMobileHotspotOn", Status(Send(6, PhoneA)));
            Wait.Until(() => Notified(PhoneA, "FailMobileHotspotOn"));
        }

        [Fact]
        public void MissingPackageDeregistersTheService()
        {
            // With no packages, a type 5 request leads the service to deregister and launch no
            // notify URI at all.
            Machine.Set("packages", new JArray());
            Service.SearchedDevices.Clear();
            Send(5);
            Wait.Until(() => !Service.IsRegistered);
            Assert.False(Launched());
        }
    }
}
