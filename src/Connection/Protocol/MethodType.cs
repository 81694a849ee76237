namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>A packet's method; on the wire in upper case with underscores (PostRequest is POST_REQUEST).</summary>
    public enum MethodType
    {
        Request,
        PostRequest,
        UseEvent,
        Disconnect
    }
}
