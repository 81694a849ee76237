// Stand-in for the MultiControl app (another program): its message window, present while its
// package is in the machine's "packages", logs each connection-state message and answers the
// media-connection query with 1 while "multiControl.mediaConnected" is true, else 0.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs.MultiControl
{
    public static class MultiControlApp
    {
        public const string WindowClassName = "QuavilorMultiControlMessageWindow";
        const string PackageFamilyName = "QUAVILORELECTRONICSCoLtd.MultiControl_wyx1vj98g3asy";

        public static readonly IntPtr WindowHandle = new IntPtr(0x4D43);

        public static bool IsInstalled
        {
            get { return Machine.Get<string[]>("packages", new string[0]).Contains(PackageFamilyName); }
        }

        public static IntPtr WindowProc(string message)
        {
            Console.Error.WriteLine("[stand-in] MultiControl received " + message);
            if ((string)JObject.Parse(message)["State"] == "MultiControlMediaConnection")
            {
                return new IntPtr(Machine.Get<bool>("multiControl.mediaConnected") ? 1 : 0);
            }

            return IntPtr.Zero;
        }
    }
}
