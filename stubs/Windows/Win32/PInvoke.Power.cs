// Stand-in for the Win32 power, screen saver and lock calls (kernel32, powrprof, user32), answered
// from and written to the machine file's "power", "screenSaver" and "lock" parts.
using System;
using Stubs;

namespace Windows.Win32
{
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

        /// <summary>Writes "power.displayRequired" (the screen is kept on).</summary>
        public static uint SetThreadExecutionState(uint esFlags)
        {
            Console.Error.WriteLine("[stand-in] SetThreadExecutionState 0x" + esFlags.ToString("X"));
            // ES_CONTINUOUS is ignored, whereas Win32 keeps the display on only with it and
            // otherwise just resets the idle timer once.
            Machine.Set("power.displayRequired", (esFlags & ES_DISPLAY_REQUIRED) != 0);
            // Win32 answers the thread's previous state flags instead.
            return ES_CONTINUOUS;
        }

        public static uint CallNtPowerInformation(int informationLevel, out SYSTEM_POWER_POLICY outputBuffer)
        {
            // informationLevel is not checked, so every level answers this policy.
            outputBuffer = new SYSTEM_POWER_POLICY
            {
                IdleTimeout = Machine.Get<uint>("power.sleepMinutes") * 60,
                VideoTimeout = Machine.Get<uint>("power.screenOffMinutes") * 60,
                WinLogonFlags = Machine.Get<bool>("lock.enabled") ? WINLOGON_LOCK_ON_SLEEP : 0
            };
            return 0;
        }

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
            Console.Error.WriteLine("[stand-in] PostMessage 0x" + msg.ToString("X") + " 0x" + wParam.ToString("X") + " " + lParam);
            // hWnd is not checked, so the command acts on whatever window it is posted to.
            if (msg == WM_SYSCOMMAND && wParam.ToInt32() == SC_SCREENSAVE)
            {
                Machine.Set("screenSaver.running", true);
            }
            else if (msg == WM_SYSCOMMAND && wParam.ToInt32() == SC_MONITORPOWER)
            {
                // lParam 1, low power in Windows, counts as on here.
                Machine.Set("power.screenOn", lParam.ToInt32() != 2);
            }

            return true;
        }
    }
}
