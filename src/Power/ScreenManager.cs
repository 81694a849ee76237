/*
 * Reads and drives the screen saver through system parameters and broadcast window messages.
 * Between the start and stop calls, one shared static timer reads the timeout, active and secure
 * values every 2 seconds as a single joined string. It raises ScreenSaverSettingsChanged when that
 * string differs from the last read.
 */
using System;
using Windows.System.Threading;
using Windows.Win32;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Power
{
    public static class ScreenManager
    {
        /// <summary>
        /// The SC_MONITORPOWER argument that powers the display off; -1 would turn it on and 1
        /// would set low power.
        /// </summary>
        const int MonitorOff = 2;

        static ThreadPoolTimer timer;

        public static event EventHandler ScreenSaverSettingsChanged;

        /// <summary>The settings are read every 2 seconds and compared with the last read.</summary>
        public static void StartScreenSaverSettingsWatcher()
        {
            Log.Write("(+)");

            // Cancels any earlier timer, so restarting leaves exactly one watcher.
            StopScreenSaverSettingsWatcher();

            string last = ReadSettings();
            timer = ThreadPoolTimer.CreatePeriodicTimer(handler =>
            {
                string settings = ReadSettings();
                if (settings != last)
                {
                    last = settings;
                    Log.Write("Screen saver settings changed: " + settings);
                    // Raised on a thread-pool thread with a null sender and no details, so
                    // handlers must read the values again.
                    ScreenSaverSettingsChanged?.Invoke(null, EventArgs.Empty);
                }
            }, TimeSpan.FromSeconds(2));
        }

        public static void StopScreenSaverSettingsWatcher()
        {
            Log.Write("(+)");

            timer?.Cancel();
            timer = null;
        }

        public static TimeSpan GetScreenSaverTimeout()
        {
            Log.Write("(+)");

            // The parameter is in seconds, so 600 gives a ten-minute TimeSpan.
            return TimeSpan.FromSeconds(GetParameter(PInvoke.SPI_GETSCREENSAVETIMEOUT));
        }

        public static bool IsScreenSaverActive()
        {
            Log.Write("(+)");

            return GetParameter(PInvoke.SPI_GETSCREENSAVEACTIVE) != 0;
        }

        /// <summary>True when resuming from the screen saver asks for sign-in.</summary>
        public static bool IsScreenSaverSecure()
        {
            Log.Write("(+)");

            return GetParameter(PInvoke.SPI_GETSCREENSAVESECURE) != 0;
        }

        public static void RunScreenSaver()
        {
            Log.Write("(+)");

            // The command is posted to every top-level window, and the call returns without
            // waiting for it to be handled.
            PInvoke.PostMessage(PInvoke.HWND_BROADCAST, PInvoke.WM_SYSCOMMAND, new IntPtr(PInvoke.SC_SCREENSAVE), IntPtr.Zero);
        }

        public static void TurnScreenOff()
        {
            Log.Write("(+)");

            // Same broadcast as RunScreenSaver, with MonitorOff as the command's argument.
            PInvoke.PostMessage(PInvoke.HWND_BROADCAST, PInvoke.WM_SYSCOMMAND, new IntPtr(PInvoke.SC_MONITORPOWER), new IntPtr(MonitorOff));
        }

        static string ReadSettings()
        {
            // For example, timeout 600, active and not secure give "600, 1, 0"; a change to any
            // one value changes the string.
            return string.Join(", ", GetParameter(PInvoke.SPI_GETSCREENSAVETIMEOUT), GetParameter(PInvoke.SPI_GETSCREENSAVEACTIVE), GetParameter(PInvoke.SPI_GETSCREENSAVESECURE));
        }

        static int GetParameter(uint action)
        {
            int value;
            // Both uiParam and fWinIni are 0, so the call only reads; nothing is written or
            // broadcast.
            PInvoke.SystemParametersInfo(action, 0, out value, 0);
            return value;
        }
    }
}
