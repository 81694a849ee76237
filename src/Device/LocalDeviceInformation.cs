using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Settings;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.Win32;

namespace Quavilor.SecondScreen.Device
{
    /// <summary>This computer: its name, its maker and its Bluetooth radio.</summary>
    public static class LocalDeviceInformation
    {
        /// <summary>The computer's name, cached in SecondScreenSettings.LocalDeviceName once read.</summary>
        public static string GetLocalDeviceName()
        {
            Log.Write("(+)");

            string name = SecondScreenSettings.LocalDeviceName;
            if (string.IsNullOrEmpty(name))
            {
                name = new EasClientDeviceInformation().FriendlyName;
                SecondScreenSettings.LocalDeviceName = name;
            }

            return name;
        }

        public static bool IsQuavilorComputer()
        {
            Log.Write("(+)");

            string manufacturer = new EasClientDeviceInformation().SystemManufacturer ?? string.Empty;
            return manufacturer.ToUpperInvariant().Contains("QUAVILOR");
        }

        /// <summary>The LMP version of the first Bluetooth radio, or -1 when there is none.</summary>
        public static int GetLocalBluetoothLmpVersion()
        {
            Log.Write("(+)");

            BTH_RADIO_INFO radioInfo;
            int version = PInvoke.BluetoothGetLocalRadioInfo(out radioInfo) ? radioInfo.lmpVersion : -1;
            Log.Write("version = " + version);
            return version;
        }
    }
}
