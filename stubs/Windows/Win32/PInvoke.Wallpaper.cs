// Stand-in for the desktop wallpaper calls: IDesktopWallpaper's methods (COM, as plain functions
// returning their out value) and the registry value holding the wallpaper kind, answered from the
// machine file's "wallpaper" part.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        /// <summary>RegGetValue on HKEY_CURRENT_USER; knows Software\Quavilor\Wallpaper "Type" ("wallpaper.type").</summary>
        public static string RegGetValue(string subKey, string valueName)
        {
            return subKey == @"Software\Quavilor\Wallpaper" && valueName == "Type" ? Machine.Get<string>("wallpaper.type") : null;
        }

        /// <summary>IDesktopWallpaper::GetBackgroundColor: a COLORREF (0x00BBGGRR) from "#RRGGBB".</summary>
        public static uint GetBackgroundColor()
        {
            uint rgb = Convert.ToUInt32(Machine.Get<string>("wallpaper.backgroundColor").TrimStart('#'), 16);
            return ((rgb >> 16) & 0xFF) | (rgb & 0xFF00) | ((rgb & 0xFF) << 16);
        }

        public static uint GetMonitorDevicePathCount()
        {
            return (uint)Machine.Get<JArray>("wallpaper.monitors", new JArray()).Count;
        }

        public static string GetMonitorDevicePathAt(uint monitorIndex)
        {
            return Machine.Get<string>("wallpaper.monitors[" + monitorIndex + "].monitorDevicePath");
        }

        /// <summary>IDesktopWallpaper::GetWallpaper: the picture's path on that monitor ("" if none).</summary>
        public static string GetWallpaper(string monitorId)
        {
            var monitor = Machine.Get<JArray>("wallpaper.monitors", new JArray()).FirstOrDefault(x => (string)x["monitorDevicePath"] == monitorId);
            return (string)monitor?["filePath"] ?? "";
        }
    }
}
