// Stand-in for Windows.System.Launcher: the apps behind the URIs (Nearby Devices, MultiControl)
// are other programs, so a launch is written to the log.
using System;
using System.Threading.Tasks;

namespace Windows.System
{
    public static class Launcher
    {
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            Console.Error.WriteLine("[stand-in] launched URI: " + uri);
            return Task.FromResult(true);
        }
    }
}
