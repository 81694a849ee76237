/*
 * Keeps the display awake or lets it sleep through the thread execution state. It also reads the
 * power plan's screen and idle timeouts in whole minutes and, between Start and Stop, polls them
 * on one shared static timer.
 */
using System;
using Windows.System.Threading;
using Windows.Win32;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Power
{
    public static class PowerManager
    {
        /// <summary>The plan's times in minutes; 0 means never.</summary>
        public struct POWER_CURRENT_TIME
        {
            public uint screen;
            public uint idle;
        }

        static ThreadPoolTimer timer;

        public static event EventHandler<POWER_CURRENT_TIME> PowerTimeChanged;

        public static void PreventScreenOff()
        {
            Log.Write("(+)");

            // ES_CONTINUOUS keeps the display request in force until a later call on this thread
            // replaces it.
            PInvoke.SetThreadExecutionState(PInvoke.ES_CONTINUOUS | PInvoke.ES_DISPLAY_REQUIRED);
        }

        public static void AllowScreenOff()
        {
            Log.Write("(+)");

            // ES_CONTINUOUS alone clears the display requirement that PreventScreenOff set.
            PInvoke.SetThreadExecutionState(PInvoke.ES_CONTINUOUS);
        }

        public static POWER_CURRENT_TIME GetPowerCurrentTime()
        {
            Log.Write("(+)");

            return ReadPowerTime();
        }

        /// <summary>Watches the plan: it is read every 2 seconds and compared with the last read.</summary>
        public static void Start()
        {
            Log.Write("(+)");

            // Cancels any running timer first, so a second Start never leaves two watchers.
            Stop();

            POWER_CURRENT_TIME last = ReadPowerTime();
            timer = ThreadPoolTimer.CreatePeriodicTimer(handler =>
            {
                POWER_CURRENT_TIME time = ReadPowerTime();
                if (time.screen != last.screen || time.idle != last.idle)
                {
                    last = time;
                    Log.Write("screen = " + time.screen + ", idle = " + time.idle);
                    // Raised on a thread-pool thread with a null sender.
                    PowerTimeChanged?.Invoke(null, time);
                }
            }, TimeSpan.FromSeconds(2));
        }

        public static void Stop()
        {
            Log.Write("(+)");

            timer?.Cancel();
            timer = null;
        }

        static POWER_CURRENT_TIME ReadPowerTime()
        {
            SYSTEM_POWER_POLICY policy;
            PInvoke.CallNtPowerInformation(PInvoke.SystemPowerPolicyCurrent, out policy);

            // Seconds are divided down to whole minutes, so 90 seconds reads as 1, and a change
            // from 60 to 90 goes unreported. A 0 stays 0, meaning never.
            return new POWER_CURRENT_TIME { screen = policy.VideoTimeout / 60, idle = policy.IdleTimeout / 60 };
        }
    }
}
