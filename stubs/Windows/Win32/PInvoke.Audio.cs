// Stand-in for the Core Audio default-endpoint calls (IMMDeviceEnumerator::GetDefaultAudioEndpoint
// for render, and the policy config's SetDefaultEndpoint), as plain functions over the machine
// file's "audio.defaultRenderDeviceId".
using System;
using Stubs;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        /// <summary>The id of the default render endpoint.</summary>
        public static string GetDefaultAudioEndpoint()
        {
            return Machine.Get<string>("audio.defaultRenderDeviceId");
        }

        public static void SetDefaultEndpoint(string deviceId)
        {
            Console.Error.WriteLine("[stand-in] SetDefaultEndpoint " + deviceId);
            Machine.Set("audio.defaultRenderDeviceId", deviceId);
        }
    }
}
