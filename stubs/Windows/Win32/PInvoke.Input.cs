// Stand-in for user32's GetLastInputInfo: the time of the last keyboard or mouse input is
// "input.lastInputTime" in the machine file. A person simulates input by changing that number.
using Stubs;

namespace Windows.Win32
{
    public struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }

    public static partial class PInvoke
    {
        public static bool GetLastInputInfo(ref LASTINPUTINFO plii)
        {
            plii.dwTime = Machine.Get<uint>("input.lastInputTime");
            return true;
        }
    }
}
