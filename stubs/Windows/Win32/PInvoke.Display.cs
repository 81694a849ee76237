// Stand-in for the Win32 display calls (QueryDisplayConfig, SetDisplayConfig, EnumDisplaySettings,
// ChangeDisplaySettingsEx), answered from the machine file's "displays" and "displayMode" and
// writing changes back to them.
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Windows.Win32
{
    /// <summary>One active display path as QueryDisplayConfig and DisplayConfigGetDeviceInfo report it, flattened.</summary>
    public struct DISPLAYCONFIG_PATH_INFO
    {
        /// <summary>The source's GDI name, e.g. \\.\DISPLAY1.</summary>
        public string viewGdiDeviceName;
        public uint outputTechnology;
        /// <summary>The monitor is a second-screen sink (the machine display's "isSecondScreen").</summary>
        public bool isSecondScreen;
    }

    /// <summary>The DEVMODEW fields a display mode change uses.</summary>
    public struct DEVMODEW
    {
        public uint dmPelsWidth;
        public uint dmPelsHeight;
        /// <summary>DMDO_DEFAULT (0), DMDO_90 (1), DMDO_180 (2), DMDO_270 (3).</summary>
        public uint dmDisplayOrientation;
    }

    public static partial class PInvoke
    {
        public const int ENUM_CURRENT_SETTINGS = -1;
        public const int DISP_CHANGE_SUCCESSFUL = 0;
        public const int DISP_CHANGE_FAILED = -1;
        public const uint DISPLAYCONFIG_OUTPUT_TECHNOLOGY_MIRACAST = 15;
        public const uint DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL = 0x80000000;
        public const uint SDC_TOPOLOGY_INTERNAL = 0x1;
        public const uint SDC_TOPOLOGY_EXTERNAL = 0x8;
        public const uint SDC_APPLY = 0x80;

        /// <summary>"displayMode" names of the topologies DISPLAYCONFIG_TOPOLOGY_ID 1, 2, 4 and 8.</summary>
        static readonly string[] Topologies = { "Internal", "Clone", "Extended", "SecondScreenOnly" };

        /// <summary>The active paths and, as with QDC_DATABASE_CURRENT, the current topology id.</summary>
        public static int QueryDisplayConfig(out DISPLAYCONFIG_PATH_INFO[] paths, out uint currentTopologyId)
        {
            paths = Machine.Get<JArray>("displays", new JArray()).Select(display => new DISPLAYCONFIG_PATH_INFO
            {
                viewGdiDeviceName = (string)display["deviceName"],
                outputTechnology = (bool?)display["isMiracast"] == true ? DISPLAYCONFIG_OUTPUT_TECHNOLOGY_MIRACAST : DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL,
                isSecondScreen = (bool?)display["isSecondScreen"] == true
            }).ToArray();
            currentTopologyId = 1u << Array.IndexOf(Topologies, Machine.Get<string>("displayMode"));
            return 0;
        }

        /// <summary>
        /// Applies an SDC_TOPOLOGY_* flag. As after Windows' "PC screen only", the internal topology
        /// then ends every wireless projection, shortly after the call returns: Miracast displays go,
        /// and the Wi-Fi Direct and USB links ("usb.open", "usb.connectedSinkId") are released.
        /// </summary>
        public static int SetDisplayConfig(uint flags)
        {
            string topology = Topologies[Array.IndexOf(new uint[] { 1, 2, 4, 8 }, flags & 0xF)];
            Console.Error.WriteLine("[stand-in] SetDisplayConfig " + topology);
            Machine.Set("displayMode", topology);
            if ((flags & SDC_TOPOLOGY_INTERNAL) != 0)
            {
                Task.Run(() =>
                {
                    Machine.Set("displays", new JArray(Machine.Get<JArray>("displays").Where(display => (bool?)display["isMiracast"] != true)));
                    var usb = (JObject)Machine.Get("usb");
                    usb["open"] = false;
                    usb["connectedSinkId"] = null;
                    Machine.Set("usb", usb);
                    Machine.Set("wifiDirect.inUse", false);
                });
            }

            return 0;
        }

        public static bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODEW devMode)
        {
            JToken display = FindDisplay(deviceName);
            if (display == null)
            {
                return false;
            }

            devMode.dmPelsWidth = (uint)display["width"];
            devMode.dmPelsHeight = (uint)display["height"];
            devMode.dmDisplayOrientation = (uint)display["orientation"] / 90;
            return true;
        }

        /// <summary>Sets the display's resolution and orientation (writes its "width", "height", "orientation").</summary>
        public static int ChangeDisplaySettingsEx(string deviceName, ref DEVMODEW devMode)
        {
            JToken display = FindDisplay(deviceName);
            if (display == null)
            {
                return DISP_CHANGE_FAILED;
            }

            Console.Error.WriteLine($"[stand-in] ChangeDisplaySettingsEx {deviceName} {devMode.dmPelsWidth}x{devMode.dmPelsHeight} DMDO {devMode.dmDisplayOrientation}");
            display["width"] = devMode.dmPelsWidth;
            display["height"] = devMode.dmPelsHeight;
            display["orientation"] = devMode.dmDisplayOrientation * 90;
            Machine.Set("displays" + display.Path, display);
            return DISP_CHANGE_SUCCESSFUL;
        }

        static JToken FindDisplay(string deviceName)
        {
            return Machine.Get<JArray>("displays", new JArray()).FirstOrDefault(display => (string)display["deviceName"] == deviceName);
        }
    }
}
