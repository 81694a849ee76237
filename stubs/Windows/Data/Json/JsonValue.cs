// Stand-in for Windows.Data.Json.JsonValue (the factory methods called), over Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    /// <summary>
    /// Only string and boolean values can be made here.
    /// </summary>
    public sealed class JsonValue : IJsonValue
    {
        readonly JValue value;

        JsonValue(JValue value)
        {
            this.value = value;
        }

        public static JsonValue CreateStringValue(string input)
        {
            return new JsonValue(new JValue(input));
        }

        public static JsonValue CreateBooleanValue(bool input)
        {
            return new JsonValue(new JValue(input));
        }

        public string Stringify()
        {
            return value.ToString(Formatting.None);
        }
    }
}
