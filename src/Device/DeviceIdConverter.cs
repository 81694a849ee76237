using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Device
{
    /// <summary>
    /// Converts between the id forms of one device: the Miracast sink id
    /// "\\?\DISPLAYMIRRORING#WiFiDirect#&lt;mac&gt;", its Wi-Fi Direct (P2P) MAC and its MCF id.
    /// </summary>
    public static class DeviceIdConverter
    {
        /// <summary>The MAC after the last '#' of a Miracast id, lower case; empty when the id has none.</summary>
        public static string ConvertMiracastIdToP2PId(string id)
        {
            Log.Write("(+)");

            int index = id?.LastIndexOf('#') ?? -1;
            return index < 0 ? string.Empty : id.Substring(index + 1).ToLowerInvariant();
        }

        /// <summary>The MCF id of a Miracast id; an id with no MAC (already an MCF id) is returned as it is.</summary>
        public static string ConvertMiracastIdToMcfId(string id)
        {
            Log.Write("(+)");

            string mac = ConvertMiracastIdToP2PId(id);
            return string.IsNullOrEmpty(mac) ? id : GetMacAddressHashCodeId(mac);
        }

        /// <summary>
        /// A stable id from a MAC: the 31-based hash of its lower-case text as 8 hex digits,
        /// the same on every run and runtime. Empty for an empty MAC.
        /// </summary>
        public static string GetMacAddressHashCodeId(string macAddress)
        {
            Log.Write("(+)");

            if (string.IsNullOrEmpty(macAddress))
            {
                return string.Empty;
            }

            int hash = 0;
            foreach (char c in macAddress.ToLowerInvariant())
            {
                hash = unchecked(31 * hash + c);
            }

            return hash.ToString("x8");
        }
    }
}
