/*
 * Builds the checkPackageRequest message for one package name. McfManager.SendSimpleMessage
 * serializes it through ToJson. A reply of type checkPackageResponse is raised later as
 * CheckPackageResponseReceived.
 */
using Newtonsoft.Json.Linq;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.MCF.Message
{
    /// <summary>Asks the phone for the installed version of an app package.</summary>
    public class CheckPackageRequest : IMessage
    {
        public string PackageName { get; private set; }

        public CheckPackageRequest(string packageName)
        {
            Log.Write("(+) packageName = " + packageName);
            PackageName = packageName;
        }

        public JObject ToJson()
        {
            Log.Write("(+)");
            return new JObject { ["type"] = "checkPackageRequest", ["packageName"] = PackageName };
        }
    }
}
