using Quavilor.SecondScreen.Diagnostics;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;

namespace Quavilor.SecondScreen.Network.WiFi
{
    public static class MobileHotsot
    {
        public static bool IsMobileHotspotOn()
        {
            Log.Write("(+)");

            // Without an internet connection there is nothing to share, so the hotspot is off.
            var profile = NetworkInformation.GetInternetConnectionProfile();
            if (profile == null)
            {
                return false;
            }

            var state = NetworkOperatorTetheringManager.CreateFromConnectionProfile(profile).TetheringOperationalState;
            Log.Write("state = " + state);
            return state == TetheringOperationalState.On;
        }
    }
}
