/*
 * The kinds of link through which a second-screen device is found or connected.
 */
namespace Quavilor.SecondScreen.Device
{
    public enum SecondScreenConnectionType
    {
        Miracast,
        Mcf,
        LocalPc,
        Wifi
    }
}
