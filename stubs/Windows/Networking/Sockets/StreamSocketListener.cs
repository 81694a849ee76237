// Stand-in for Windows.Networking.Sockets.StreamSocketListener: a TCP listener (System.Net.Sockets)
// on 127.0.0.1, where the tablet's stand-in (any TCP client) connects.
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Networking.Sockets
{
    public sealed class StreamSocketListener : global::System.IDisposable
    {
        Socket listener;

        const int SOL_SOCKET = 1;
        const int SO_REUSEADDR = 2;

        [DllImport("libc")]
        static extern int setsockopt(int socket, int level, int optionName, ref int optionValue, int optionLength);

        public event TypedEventHandler<StreamSocketListener, StreamSocketListenerConnectionReceivedEventArgs> ConnectionReceived;

        /// <summary>
        /// Binds the port and accepts connections until disposed. As on Windows, the port can be
        /// bound again while closed connections linger (SO_REUSEADDR), but not by a second
        /// listener (Mono's ReuseAddress would also set SO_REUSEPORT, so libc's is used).
        /// </summary>
        public Task BindServiceNameAsync(string localServiceName)
        {
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            int on = 1;
            setsockopt((int)listener.Handle, SOL_SOCKET, SO_REUSEADDR, ref on, sizeof(int));
            listener.Bind(new IPEndPoint(IPAddress.Loopback, int.Parse(localServiceName)));
            listener.Listen(4);
            global::System.Console.Error.WriteLine("[stand-in] listening on 127.0.0.1:" + localServiceName);
            AcceptAsync(listener);
            return Task.CompletedTask;
        }

        async void AcceptAsync(Socket socket)
        {
            try
            {
                while (true)
                {
                    Socket accepted = await Task.Factory.FromAsync(socket.BeginAccept, socket.EndAccept, null);
                    ConnectionReceived?.Invoke(this, new StreamSocketListenerConnectionReceivedEventArgs(new StreamSocket(accepted)));
                }
            }
            catch (global::System.Exception)
            {
                // The listener was disposed.
            }
        }

        public void Dispose()
        {
            listener?.Close();
        }
    }
}
