// Stand-in for the maker's MCF SDK messaging and the phones behind it: a message to a phone in
// the machine file's "mcfPhones" is answered as that phone would, a moment later, through
// MessageReceived (message formats: README, "MCF").
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Mcf.Sdk
{
    public static class McfClient
    {
        /// <summary>Raised with the phone and the message text of each message a phone sends.</summary>
        public static event Action<McfDevice, string> MessageReceived;

        /// <summary>
        /// Delivers a message: null when the phone got it, else why it could not be reached
        /// ("ServerNotConnected", "DeviceNotFound").
        /// </summary>
        public static async Task<string> SendAsync(string deviceId, string message)
        {
            await Task.Delay(20);
            if (!Machine.Get("mcfService.connected", true))
            {
                return "ServerNotConnected";
            }

            JToken phone = Machine.Get<JArray>("mcfPhones", new JArray()).FirstOrDefault(x => (string)x["mcfId"] == deviceId);
            if (phone == null)
            {
                return "DeviceNotFound";
            }

            Console.Error.WriteLine("[stand-in] MCF phone " + deviceId + " got " + message);
            JObject reply = Answer(phone, JObject.Parse(message));
            if (reply != null)
            {
                Reply(ToDevice(phone), reply.ToString(Formatting.None));
            }

            return null;
        }

        internal static McfDevice ToDevice(JToken phone)
        {
            return new McfDevice((string)phone["mcfId"], (string)phone["name"]);
        }

        static async void Reply(McfDevice phone, string reply)
        {
            await Task.Delay(100);
            Console.Error.WriteLine("[stand-in] MCF phone " + phone.DeviceId + " answers " + reply);
            MessageReceived?.Invoke(phone, reply);
        }

        /// <summary>
        /// The phone's package version for a check-package request; for a "start" intent, an intent
        /// whose extra data holds the phone's reply type, P2P id and reason. Nothing for the rest.
        /// </summary>
        static JObject Answer(JToken phone, JObject message)
        {
            string type = (string)message["type"];
            if (type == "checkPackageRequest")
            {
                return new JObject { ["type"] = "checkPackageResponse", ["packageName"] = message["packageName"], ["version"] = phone["packageVersion"] };
            }

            if (type == "startIntent" && (string)JObject.Parse((string)message["extraData"])["type"] == "start")
            {
                var extraData = new JObject { ["type"] = phone["replyType"] ?? "startResponse", ["deviceId"] = phone["p2pId"], ["reason"] = phone["reason"] };
                return new JObject { ["type"] = "startIntent", ["action"] = message["action"], ["extraData"] = extraData.ToString(Formatting.None) };
            }

            return null;
        }
    }
}
