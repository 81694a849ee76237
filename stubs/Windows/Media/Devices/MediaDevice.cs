// Stand-in for Windows.Media.Devices.MediaDevice: raises DefaultAudioRenderDeviceChanged when the
// machine file's "audio.defaultRenderDeviceId" changes.
using System.Threading;
using Stubs;
using Windows.Foundation;

namespace Windows.Media.Devices
{
    /// <summary>
    /// Carries only Id; the Windows event args also give the AudioDeviceRole.
    /// </summary>
    public sealed class DefaultAudioRenderDeviceChangedEventArgs
    {
        internal DefaultAudioRenderDeviceChangedEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public static class MediaDevice
    {
        static string defaultRenderDeviceId = Machine.Get<string>("audio.defaultRenderDeviceId");

        static MediaDevice()
        {
            Machine.Changed += Machine_Changed;
        }

        public static event TypedEventHandler<object, DefaultAudioRenderDeviceChangedEventArgs> DefaultAudioRenderDeviceChanged;

        static void Machine_Changed(object sender, string part)
        {
            if (part != "audio")
            {
                return;
            }

            string id = Machine.Get<string>("audio.defaultRenderDeviceId");
            if (Interlocked.Exchange(ref defaultRenderDeviceId, id) != id)
            {
                DefaultAudioRenderDeviceChanged?.Invoke(null, new DefaultAudioRenderDeviceChangedEventArgs(id));
            }
        }
    }
}
