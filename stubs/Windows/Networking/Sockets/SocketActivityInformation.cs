// Stand-in for Windows.Networking.Sockets.SocketActivityInformation: there is no socket broker
// here, so no socket or listener is ever handed over.
using System.Collections.Generic;

namespace Windows.Networking.Sockets
{
    public sealed class SocketActivityInformation
    {
        public static IReadOnlyDictionary<string, SocketActivityInformation> AllSockets { get; } = new Dictionary<string, SocketActivityInformation>();

        public StreamSocket StreamSocket { get; }

        public StreamSocketListener StreamSocketListener { get; }
    }
}
