namespace Quavilor.SecondScreen.MCF
{
    /// <summary>Why the last message could not reach the phone (names as the MCF SDK reports them).</summary>
    public enum McfFailureReason
    {
        None,
        DeviceNotFound,
        ServerNotConnected
    }
}
