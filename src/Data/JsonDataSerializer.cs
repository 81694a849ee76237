/*
 * Turns an object into a JSON string with Json.NET's default settings, logging each call.
 */
using Newtonsoft.Json;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Data
{
    public static class JsonDataSerializer
    {
        public static string Serialize(object value)
        {
            Log.Write("(+)");
            return JsonConvert.SerializeObject(value);
        }
    }
}
