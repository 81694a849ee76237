using Windows.Win32;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Power
{
    public static class LockManager
    {
        /// <summary>True when the power plan locks the PC on sleep (sign-in required on wake).</summary>
        public static bool IsLockEnabled()
        {
            Log.Write("(+)");

            SYSTEM_POWER_POLICY policy;
            PInvoke.CallNtPowerInformation(PInvoke.SystemPowerPolicyCurrent, out policy);

            return (policy.WinLogonFlags & PInvoke.WINLOGON_LOCK_ON_SLEEP) != 0;
        }

        public static void LockWorkStation()
        {
            Log.Write("(+)");

            PInvoke.LockWorkStation();
        }
    }
}
