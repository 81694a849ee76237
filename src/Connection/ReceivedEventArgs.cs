/*
 * Carries one whole packet's text, as TcpServer's Content-Length framing cut it from the stream.
 */
using System;

namespace Quavilor.SecondScreen.Connection
{
    public class ReceivedEventArgs : EventArgs
    {
        public ReceivedEventArgs(string packet)
        {
            Packet = packet;
        }

        public string Packet { get; }
    }
}
