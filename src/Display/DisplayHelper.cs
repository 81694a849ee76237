/*
 * Reads the active display paths through QueryDisplayConfig, and changes either the second
 * screen's mode through ChangeDisplaySettingsEx or the whole topology through SetDisplayConfig.
 * Each method queries afresh, and no state is kept between calls. Rotate and Change16to10Ratio
 * first find the second screen's GDI name and read its current mode. If there is no second screen
 * or the read fails, they return false. Otherwise they edit that mode and apply it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavilor.SecondScreen.Diagnostics;
using Windows.Win32;

namespace Quavilor.SecondScreen.Display
{
    /// <summary>Reads and changes the PC's displays through the Win32 display configuration calls.</summary>
    public static class DisplayHelper
    {
        /// <summary>
        /// Builds one DisplayMonitorInfo per active path, and copies the topology from the same
        /// query into each one. MonitorName is left unset.
        /// </summary>
        public static List<DisplayMonitorInfo> GetDisplayMonitorSettings()
        {
            Log.Write("(+)");

            PInvoke.QueryDisplayConfig(out DISPLAYCONFIG_PATH_INFO[] paths, out uint topology);
            var monitors = new List<DisplayMonitorInfo>();
            foreach (var path in paths)
            {
                var devMode = new DEVMODEW();
                PInvoke.EnumDisplaySettings(path.viewGdiDeviceName, PInvoke.ENUM_CURRENT_SETTINGS, ref devMode);
                bool isMiracast = path.outputTechnology == PInvoke.DISPLAYCONFIG_OUTPUT_TECHNOLOGY_MIRACAST;
                // MonitorNumber keeps only the digits of the GDI name, so \\.\DISPLAY2 gives 2.
                // SecondScreen wins over Miracast for the device type. The stored orientation
                // index times 90 gives degrees, so index 1 becomes Portrait.
                monitors.Add(new DisplayMonitorInfo
                {
                    MonitorNumber = int.Parse(new string(path.viewGdiDeviceName.Where(char.IsDigit).ToArray())),
                    IsMiracast = isMiracast,
                    IsSecondScreen = path.isSecondScreen,
                    DeviceType = path.isSecondScreen ? DisplayDeviceType.SecondScreen : isMiracast ? DisplayDeviceType.Miracast : DisplayDeviceType.Local,
                    Mode = (DisplayMode)topology,
                    Orientation = (DisplayOrientation)(devMode.dmDisplayOrientation * 90)
                });
            }

            return monitors;
        }

        /// <summary>
        /// Only the topology is used; the paths from the query are discarded.
        /// </summary>
        public static DisplayMode GetCurrentDisplayMode()
        {
            Log.Write("(+)");

            PInvoke.QueryDisplayConfig(out DISPLAYCONFIG_PATH_INFO[] paths, out uint topology);
            return (DisplayMode)topology;
        }

        /// <summary>Rotates the second screen; a quarter turn swaps its width and height.</summary>
        public static bool Rotate(DisplayOrientation orientation)
        {
            Log.Write("(+) orientation = " + orientation);

            string deviceName = GetSecondScreenDeviceName();
            var devMode = new DEVMODEW();
            if (deviceName == null || !PInvoke.EnumDisplaySettings(deviceName, PInvoke.ENUM_CURRENT_SETTINGS, ref devMode))
            {
                return false;
            }

            // Converts degrees to Windows' orientation index: Portrait (90) gives 1 and
            // PortraitFlipped (270) gives 3.
            uint target = (uint)orientation / 90;
            // An odd sum means a quarter turn between landscape and portrait. Going from 0 to 1
            // sums to 1, so 1920x1080 becomes 1080x1920. Going from 0 to 2 sums to 2, and the size
            // stays.
            if ((devMode.dmDisplayOrientation + target) % 2 == 1)
            {
                uint width = devMode.dmPelsWidth;
                devMode.dmPelsWidth = devMode.dmPelsHeight;
                devMode.dmPelsHeight = width;
            }

            devMode.dmDisplayOrientation = target;
            // Returns true only when Windows reports DISP_CHANGE_SUCCESSFUL.
            return PInvoke.ChangeDisplaySettingsEx(deviceName, ref devMode) == PInvoke.DISP_CHANGE_SUCCESSFUL;
        }

        public static void DisplaySecondScreenOnly()
        {
            Log.Write("(+)");
            // Applies the external topology at once, so only the second screen stays on.
            PInvoke.SetDisplayConfig(PInvoke.SDC_TOPOLOGY_EXTERNAL | PInvoke.SDC_APPLY);
        }

        /// <summary>
        /// Switches to "PC screen only", which makes Windows end the wireless (Miracast or USB)
        /// projection.
        /// </summary>
        public static void DisconnectDisplay()
        {
            Log.Write("(+)");
            PInvoke.SetDisplayConfig(PInvoke.SDC_TOPOLOGY_INTERNAL | PInvoke.SDC_APPLY);
        }

        /// <summary>
        /// Gives the second screen the 16:10 shape of the tablet's panel: the long side is kept and
        /// the short side becomes 10/16 of it (1920x1080 gives 1920x1200).
        /// </summary>
        public static bool Change16to10Ratio()
        {
            Log.Write("(+)");

            string deviceName = GetSecondScreenDeviceName();
            var devMode = new DEVMODEW();
            if (deviceName == null || !PInvoke.EnumDisplaySettings(deviceName, PInvoke.ENUM_CURRENT_SETTINGS, ref devMode))
            {
                return false;
            }

            // Uses integer math: a long side of 1920 gives 1920*10/16 = 1200.
            uint shortSide = Math.Max(devMode.dmPelsWidth, devMode.dmPelsHeight) * 10 / 16;
            // Equal sides count as landscape, so the height is the side that changes. A portrait
            // 1080x1920 instead gets width 1200.
            if (devMode.dmPelsWidth >= devMode.dmPelsHeight)
            {
                devMode.dmPelsHeight = shortSide;
            }
            else
            {
                devMode.dmPelsWidth = shortSide;
            }

            return PInvoke.ChangeDisplaySettingsEx(deviceName, ref devMode) == PInvoke.DISP_CHANGE_SUCCESSFUL;
        }

        private static string GetSecondScreenDeviceName()
        {
            Log.Write("(+)");

            PInvoke.QueryDisplayConfig(out DISPLAYCONFIG_PATH_INFO[] paths, out uint topology);
            // Takes the first path flagged as the second screen, or null when there is none;
            // callers return false on null.
            return paths.Where(x => x.isSecondScreen).Select(x => x.viewGdiDeviceName).FirstOrDefault();
        }
    }
}
