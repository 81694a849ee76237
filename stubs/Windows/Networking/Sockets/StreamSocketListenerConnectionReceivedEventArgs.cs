// Stand-in for Windows.Networking.Sockets.StreamSocketListenerConnectionReceivedEventArgs.
namespace Windows.Networking.Sockets
{
    public sealed class StreamSocketListenerConnectionReceivedEventArgs
    {
        internal StreamSocketListenerConnectionReceivedEventArgs(StreamSocket socket)
        {
            Socket = socket;
        }

        public StreamSocket Socket { get; }
    }
}
