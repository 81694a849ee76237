using System.Linq;
using Quavilor.SecondScreen.Diagnostics;
using Windows.Win32;

namespace Quavilor.SecondScreen.Network.WiFiDirect
{
    /// <summary>The Wi-Fi Direct virtual adapter, as the adapters list showed it when got.</summary>
    public class WiFiDirectInterface
    {
        private const string AdapterDescription = "Microsoft Wi-Fi Direct Virtual Adapter";
        private readonly IP_ADAPTER_ADDRESSES adapter;

        private WiFiDirectInterface(IP_ADAPTER_ADDRESSES adapter)
        {
            this.adapter = adapter;
        }

        public static WiFiDirectInterface GetWiFiDirectInterface()
        {
            Log.Write("(+)");
            return new WiFiDirectInterface(PInvoke.GetAdaptersAddresses().FirstOrDefault(x => x.Description.StartsWith(AdapterDescription)));
        }

        /// <summary>In use while the adapter is up, that is while a Wi-Fi Direct link runs.</summary>
        public bool IsWiFiDirectInUse()
        {
            Log.Write("(+)");
            return adapter?.OperStatus == IF_OPER_STATUS.IfOperStatusUp;
        }

        /// <summary>The adapter's MAC, lower case with colons (e.g. "02:1a:2b:3c:4d:5e"); empty without the adapter.</summary>
        public string GetWiFiDirectMacAddress()
        {
            Log.Write("(+)");
            return adapter == null ? string.Empty : string.Join(":", adapter.PhysicalAddress.Select(x => x.ToString("x2")));
        }
    }
}
