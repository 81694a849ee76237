using Newtonsoft.Json.Linq;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.MCF.Message
{
    /// <summary>
    /// An intent started on the other side: sent to the phone to start or stop its receiver, and
    /// received from it as its reply. The extra data is a JSON object text.
    /// </summary>
    public class StartIntentRequest : IMessage
    {
        internal const string MessageType = "startIntent";
        internal const string SecondScreenAction = "com.quavilor.android.secondscreen.START";
        internal const string NewSecondScreenAction = "com.quavilor.android.secondscreen.START_NEW";
        internal const string LocalPcAction = "com.quavilor.android.pclink.START";

        public string Action { get; private set; }
        public string ExtraData { get; private set; }

        internal StartIntentRequest(string action, string extraData)
        {
            Action = action;
            ExtraData = extraData;
        }

        /// <summary>The form understood by phone apps that report no package version.</summary>
        public static StartIntentRequest CreateSecondScreenRequest(string extraData)
        {
            Log.Write("(+)");
            return new StartIntentRequest(SecondScreenAction, extraData);
        }

        public static StartIntentRequest CreateNewSecondScreenRequest(string extraData)
        {
            Log.Write("(+)");
            return new StartIntentRequest(NewSecondScreenAction, extraData);
        }

        public static StartIntentRequest CreateLocalPcRequest(string extraData)
        {
            Log.Write("(+)");
            return new StartIntentRequest(LocalPcAction, extraData);
        }

        public JObject ToJson()
        {
            Log.Write("(+)");
            return new JObject { ["type"] = MessageType, ["action"] = Action, ["extraData"] = ExtraData };
        }

        /// <summary>The extra data's type, deviceId and reason; null when there is no extra data.</summary>
        public ExtraDataReason GetExtraDataReason()
        {
            Log.Write("(+)");

            if (string.IsNullOrEmpty(ExtraData))
            {
                return null;
            }

            var json = JObject.Parse(ExtraData);
            return new ExtraDataReason
            {
                Type = (string)json["type"],
                DeviceId = (string)json["deviceId"],
                Reason = (string)json["reason"]
            };
        }
    }
}
