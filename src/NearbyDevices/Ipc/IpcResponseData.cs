using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>
    /// A response's JSON: its public properties in camelCase with enums by name, always
    /// {"statusCode": "Success" | "Fail", "reason": "None" | "Fail...", ...}.
    /// </summary>
    public abstract class IpcResponseData
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter() }
        };

        protected IpcResponseData(StatusCode statusCode, Reason reason)
        {
            StatusCode = statusCode;
            Reason = reason;
        }

        public StatusCode StatusCode { get; }
        public Reason Reason { get; }

        public string ToJson()
        {
            Log.Write("(+)");
            return JsonConvert.SerializeObject(this, settings);
        }
    }
}
