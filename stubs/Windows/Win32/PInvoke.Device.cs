// Stand-in for the Win32 device-information calls of the Device area: the network adapters
// (the Wi-Fi Direct virtual adapter from the machine file's "wifiDirect") and the Bluetooth radio
// ("computer.bluetoothLmpVersion").
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        /// <summary>GetAdaptersAddresses, answering the list of adapters.</summary>
        public static List<IP_ADAPTER_ADDRESSES> GetAdaptersAddresses()
        {
            var adapters = new List<IP_ADAPTER_ADDRESSES>();
            string mac = Machine.Get<string>("wifiDirect.macAddress");
            if (!string.IsNullOrEmpty(mac))
            {
                adapters.Add(new IP_ADAPTER_ADDRESSES
                {
                    Description = "Microsoft Wi-Fi Direct Virtual Adapter",
                    PhysicalAddress = mac.Split(':').Select(x => Convert.ToByte(x, 16)).ToArray(),
                    OperStatus = Machine.Get<bool>("wifiDirect.inUse") ? IF_OPER_STATUS.IfOperStatusUp : IF_OPER_STATUS.IfOperStatusDown
                });
            }

            return adapters;
        }

        /// <summary>
        /// The first Bluetooth radio's BTH_RADIO_INFO, as BluetoothFindFirstRadio and
        /// DeviceIoControl(IOCTL_BTH_GET_LOCAL_INFO) give it; false when there is no radio.
        /// </summary>
        public static bool BluetoothGetLocalRadioInfo(out BTH_RADIO_INFO radioInfo)
        {
            int? version = Machine.Get<int?>("computer.bluetoothLmpVersion");
            radioInfo = new BTH_RADIO_INFO { lmpVersion = (byte)(version ?? 0) };
            return version.HasValue;
        }
    }

    public class IP_ADAPTER_ADDRESSES
    {
        public string Description;
        public byte[] PhysicalAddress;
        public IF_OPER_STATUS OperStatus;
    }

    public enum IF_OPER_STATUS
    {
        IfOperStatusUp = 1,
        IfOperStatusDown = 2
    }

    public struct BTH_RADIO_INFO
    {
        public byte lmpVersion;
    }
}
