/*
 * Tells whether the PC shares its internet connection as a mobile hotspot, using the tethering
 * manager built from the current internet connection profile.
 */
using Quavilor.SecondScreen.Diagnostics;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;

namespace Quavilor.SecondScreen.Network.WiFi
{
    public static class MobileHotspot
    {
        public static bool IsMobileHotspotOn()
        {
            Log.Write("(+)");

            var profile = NetworkInformation.GetInternetConnectionProfile();
            var state = NetworkOperatorTetheringManager.CreateFromConnectionProfile(profile).TetheringOperationalState;
            Log.Write("state = " + state);
            // Only On counts; Off, InTransition and Unknown all give false.
            return state == TetheringOperationalState.On;
        }
    }
}
