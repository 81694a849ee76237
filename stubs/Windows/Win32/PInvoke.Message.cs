// Stand-in for the user32 calls that reach another program's window (FindWindow, SendMessage with
// WM_COPYDATA, the string as plain data). The only such window here is MultiControl's.
using System;
using Stubs.MultiControl;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        public const uint WM_COPYDATA = 0x004A;

        public static IntPtr FindWindow(string className, string windowName)
        {
            return className == MultiControlApp.WindowClassName && MultiControlApp.IsInstalled ? MultiControlApp.WindowHandle : IntPtr.Zero;
        }

        /// <summary>Delivers the data to the window at once and returns its answer (the LRESULT).</summary>
        public static IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, string copyData)
        {
            return hWnd == MultiControlApp.WindowHandle && msg == WM_COPYDATA ? MultiControlApp.WindowProc(copyData) : IntPtr.Zero;
        }
    }
}
