using System;
using System.Threading.Tasks;
using Quavilor.SecondScreen.Diagnostics;
using Windows.Win32;

namespace Quavilor.SecondScreen.Audio
{
    /// <summary>Reads and sets the default audio render device.</summary>
    public class AudioManager
    {
        private static readonly Lazy<AudioManager> current = new Lazy<AudioManager>(() => new AudioManager());

        public static AudioManager Current
        {
            get { return current.Value; }
        }

        /// <summary>
        /// Completes at once, so the caller holds the device before a projection it starts next can
        /// switch the default.
        /// </summary>
        public Task<AudioDevice> GetDefaultAudioDevice()
        {
            Log.Write("(+)");
            return Task.FromResult(new AudioDevice(PInvoke.GetDefaultAudioEndpoint()));
        }

        public void SetDefaultAudioDevice(AudioDevice device)
        {
            Log.Write("(+) id = " + device.Id);
            PInvoke.SetDefaultEndpoint(device.Id);
        }
    }
}
