// Stand-in for Windows.Networking.NetworkOperators.NetworkOperatorTetheringManager: the mobile
// hotspot, on when the machine file's "mobileHotspot.on" is true.
using Stubs;
using Windows.Networking.Connectivity;

namespace Windows.Networking.NetworkOperators
{
    /// <summary>
    /// Ignores the connection profile passed in, unlike Windows, whose manager belongs to that
    /// profile.
    /// </summary>
    public sealed class NetworkOperatorTetheringManager
    {
        public TetheringOperationalState TetheringOperationalState =>
            Machine.Get<bool>("mobileHotspot.on") ? TetheringOperationalState.On : TetheringOperationalState.Off;

        public static NetworkOperatorTetheringManager CreateFromConnectionProfile(ConnectionProfile profile)
        {
            return new NetworkOperatorTetheringManager();
        }
    }

    public enum TetheringOperationalState
    {
        On,
        Off
    }
}
