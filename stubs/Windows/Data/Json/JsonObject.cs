// Stand-in for Windows.Data.Json.JsonObject (the members called), over Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    public sealed class JsonObject : IJsonValue
    {
        readonly JObject json = new JObject();

        public void SetNamedValue(string name, IJsonValue value)
        {
            // Stores a parsed copy of the value's text, not the value object itself.
            json[name] = JToken.Parse(value.Stringify());
        }

        public string Stringify()
        {
            return json.ToString(Formatting.None);
        }

        public override string ToString()
        {
            return Stringify();
        }
    }
}
