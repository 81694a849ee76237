namespace Quavilor.SecondScreen.Message
{
    /// <summary>
    /// The second screen's connection state, also sent to MultiControl; MultiControlMediaConnection
    /// asks MultiControl for its own media connection state.
    /// </summary>
    public enum ConnectionState
    {
        None,
        Connecting,
        Connected,
        Disconnected,
        MultiControlMediaConnection
    }
}
