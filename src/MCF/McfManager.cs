using System;
using System.Threading;
using System.Threading.Tasks;
using Mcf.Sdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.MCF.Message;
using Windows.Data.Json;

namespace Quavilor.SecondScreen.MCF
{
    /// <summary>
    /// Messaging with phones over the maker's MCF SDK. Replies come later through the events,
    /// never inside SendSimpleMessage.
    /// </summary>
    public class McfManager
    {
        private static readonly Lazy<McfManager> current = new Lazy<McfManager>(() => new McfManager());
        private int discoveryCount = 0;

        public static McfManager Current
        {
            get { return current.Value; }
        }

        /// <summary>True while at least one MCF device watcher is running.</summary>
        public bool IsDiscovering
        {
            get { return discoveryCount > 0; }
        }

        /// <summary>Why the last message could not be sent; None once a message reached the phone.</summary>
        public McfFailureReason FailureReason { get; private set; } = McfFailureReason.None;

        public event EventHandler<CheckPackageResponseReceivedEventArgs> CheckPackageResponseReceived;
        public event EventHandler<StartIntentReceivedEventArgs> StartIntentReceived;
        public event EventHandler<MessageSentEventArgs> MessageSent;

        private McfManager()
        {
            McfClient.MessageReceived += McfClient_MessageReceived;
        }

        /// <summary>Counts the MCF watchers running (called by the watchers' Start and Stop).</summary>
        internal void SetDiscovering(bool isStarted)
        {
            Log.Write("(+) isStarted = " + isStarted);
            Interlocked.Add(ref discoveryCount, isStarted ? 1 : -1);
        }

        /// <summary>
        /// Sends the message; a phone that cannot be reached sets FailureReason instead of throwing.
        /// </summary>
        public async Task SendSimpleMessage(string id, IMessage message)
        {
            Log.Write("(+) id = " + Log.MaskString(id) + ", message = " + message.GetType().Name);

            string failure = await McfClient.SendAsync(id, message.ToJson().ToString(Formatting.None));
            if (failure != null)
            {
                Log.Write("Failed to send: " + failure);
                FailureReason = (McfFailureReason)Enum.Parse(typeof(McfFailureReason), failure);
                return;
            }

            FailureReason = McfFailureReason.None;
            MessageSent?.Invoke(this, new MessageSentEventArgs(message));
        }

        /// <summary>The extra data of a start intent: {"type", "deviceId", "deviceName"}.</summary>
        public JsonObject CreateExtraData(string localId, string localName, string type)
        {
            Log.Write("(+) type = " + type);

            var extraData = new JsonObject();
            extraData.SetNamedValue("type", JsonValue.CreateStringValue(type));
            extraData.SetNamedValue("deviceId", JsonValue.CreateStringValue(localId));
            extraData.SetNamedValue("deviceName", JsonValue.CreateStringValue(localName));
            return extraData;
        }

        /// <summary>CreateExtraData plus "isUsbEnabled", so the phone may offer USB.</summary>
        public JsonObject CreateExtraDataUsb(string localId, string localName, string type, bool isUsbEnabled)
        {
            Log.Write("(+) type = " + type + ", isUsbEnabled = " + isUsbEnabled);

            var extraData = CreateExtraData(localId, localName, type);
            extraData.SetNamedValue("isUsbEnabled", JsonValue.CreateBooleanValue(isUsbEnabled));
            return extraData;
        }

        private void McfClient_MessageReceived(McfDevice device, string text)
        {
            Log.Write("(+) id = " + Log.MaskString(device.DeviceId));

            var json = JObject.Parse(text);
            string type = (string)json["type"];
            if (type == "checkPackageResponse")
            {
                var response = new CheckPackageResponse((long)json["version"]);
                CheckPackageResponseReceived?.Invoke(this, new CheckPackageResponseReceivedEventArgs(device, response));
            }
            else if (type == StartIntentRequest.MessageType)
            {
                var request = new StartIntentRequest((string)json["action"], (string)json["extraData"]);
                StartIntentReceived?.Invoke(this, new StartIntentReceivedEventArgs(request));
            }
        }
    }
}
