// Stand-in for Windows.Networking.Sockets.StreamSocket: a connected TCP socket
// (System.Net.Sockets).
using System.IO;
using System.Net.Sockets;
using Windows.Storage.Streams;

namespace Windows.Networking.Sockets
{
    public sealed class StreamSocket : global::System.IDisposable
    {
        readonly Socket socket;

        /// <summary>
        /// Internal, and there is no ConnectAsync, so unlike Windows this stub cannot open an
        /// outgoing connection.
        /// </summary>
        internal StreamSocket(Socket socket)
        {
            this.socket = socket;
            var stream = new SocketStream { Stream = new NetworkStream(socket) };
            InputStream = stream;
            OutputStream = stream;
        }

        public IInputStream InputStream { get; }

        public IOutputStream OutputStream { get; }

        public void Dispose()
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (global::System.Exception)
            {
                // Already closed.
            }

            socket.Close();
        }

        internal sealed class SocketStream : IInputStream, IOutputStream
        {
            internal Stream Stream { get; set; }

            public void Dispose()
            {
                Stream.Dispose();
            }
        }
    }
}
