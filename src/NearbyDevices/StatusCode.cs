/*
 * A reply's outcome, which replies serialize by name as "Success" or "Fail".
 */
namespace Quavilor.SecondScreen.NearbyDevices
{
    public enum StatusCode
    {
        Success,
        Fail
    }
}
