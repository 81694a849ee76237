using Newtonsoft.Json.Linq;

namespace Quavilor.SecondScreen.MCF.Message
{
    /// <summary>A message sent to a phone through MCF.</summary>
    public interface IMessage
    {
        /// <summary>The message as the MCF SDK carries it (README, "MCF").</summary>
        JObject ToJson();
    }
}
