using Newtonsoft.Json.Linq;

namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>A request's JSON object; empty data stands for a request with no fields.</summary>
    public abstract class IpcRequestData
    {
        protected IpcRequestData(string data)
        {
            Json = JObject.Parse(string.IsNullOrEmpty(data) ? "{}" : data);
        }

        protected JObject Json { get; }
    }
}
