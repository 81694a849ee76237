// Stand-in for the Win32 power, screen saver and lock calls (kernel32, powrprof, user32), answered
// from and written to the machine file's "power", "screenSaver" and "lock" parts.
using System;
using Stubs;

namespace Windows.Win32
{
    /// <summary>The fields of the power policy that are read; timeouts in seconds, 0 = never.</summary>
    public struct SYSTEM_POWER_POLICY
    {
        public uint IdleTimeout;
        public uint VideoTimeout;
        public uint WinLogonFlags;
    }

    public static partial class PInvoke
    {
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_DISPLAY_REQUIRED = 0x00000002;
        public const int SystemPowerPolicyCurrent = 8;
        public const uint WINLOGON_LOCK_ON_SLEEP = 0x00000001;
        public const uint SPI_GETSCREENSAVETIMEOUT = 0x000E;
        public const uint SPI_GETSCREENSAVEACTIVE = 0x0010;
        public const uint SPI_GETSCREENSAVESECURE = 0x0076;
        public const uint WM_SYSCOMMAND = 0x0112;
        public const int SC_SCREENSAVE = 0xF140;
        public const int SC_MONITORPOWER = 0xF170;
        public static readonly IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);

        /// <summary>Writes "power.displayRequired"; returns the previous state.</summary>
        public static uint SetThreadExecutionState(uint esFlags)
        {
            bool displayRequired = (esFlags & ES_DISPLAY_REQUIRED) != 0;
            uint previous = ES_CONTINUOUS | (Machine.Get<bool>("power.displayRequired") ? ES_DISPLAY_REQUIRED : 0);
            Console.Error.WriteLine("[stand-in] SetThreadExecutionState: display required = " + displayRequired);
            Machine.Set("power.displayRequired", displayRequired);
            return previous;
        }

        /// <summary>The active power plan (only SystemPowerPolicyCurrent is asked for).</summary>
        public static uint CallNtPowerInformation(int informationLevel, out SYSTEM_POWER_POLICY outputBuffer)
        {
            outputBuffer = new SYSTEM_POWER_POLICY
            {
                IdleTimeout = Machine.Get<uint>("power.sleepMinutes") * 60,
                VideoTimeout = Machine.Get<uint>("power.screenOffMinutes") * 60,
                WinLogonFlags = Machine.Get<bool>("lock.enabled") ? WINLOGON_LOCK_ON_SLEEP : 0
            };
            return 0;
        }

        /// <summary>The screen saver's timeout (seconds), active and secure (1 or 0) settings.</summary>
        public static bool SystemParametersInfo(uint uiAction, uint uiParam, out int pvParam, uint fWinIni)
        {
            switch (uiAction)
            {
                case SPI_GETSCREENSAVETIMEOUT:
                    pvParam = Machine.Get<int>("screenSaver.timeoutSeconds");
                    return true;
                case SPI_GETSCREENSAVEACTIVE:
                    pvParam = Machine.Get<bool>("screenSaver.active") ? 1 : 0;
                    return true;
                case SPI_GETSCREENSAVESECURE:
                    pvParam = Machine.Get<bool>("screenSaver.secure") ? 1 : 0;
                    return true;
            }

            pvParam = 0;
            return false;
        }

        public static bool LockWorkStation()
        {
            Console.Error.WriteLine("[stand-in] workstation locked");
            Machine.Set("lock.locked", true);
            return true;
        }

        /// <summary>
        /// WM_SYSCOMMAND as Windows' desktop handles it: SC_SCREENSAVE starts the screen saver
        /// ("screenSaver.running"), SC_MONITORPOWER turns the screen off (2) or on (-1)
        /// ("power.screenOn").
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == WM_SYSCOMMAND && wParam.ToInt32() == SC_SCREENSAVE)
            {
                Console.Error.WriteLine("[stand-in] screen saver started");
                Machine.Set("screenSaver.running", true);
            }
            else if (msg == WM_SYSCOMMAND && wParam.ToInt32() == SC_MONITORPOWER)
            {
                Console.Error.WriteLine("[stand-in] screen " + (lParam.ToInt32() == 2 ? "off" : "on"));
                Machine.Set("power.screenOn", lParam.ToInt32() != 2);
            }

            return true;
        }
    }
}
