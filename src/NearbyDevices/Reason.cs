namespace Quavilor.SecondScreen.NearbyDevices
{
    /// <summary>Why a request or a connection failed (None on success).</summary>
    public enum Reason
    {
        None,
        FailUnknown,
        FailSmartViewInUse,
        FailSecondScreenInUse,
        FailNotFoundId,
        FailMobileHotspotOn,
        FailSameAsConnectedDevice,
        FailDifferentFromConnectedDevice
    }
}
