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
        TcpListener listener;

        public event TypedEventHandler<StreamSocketListener, StreamSocketListenerConnectionReceivedEventArgs> ConnectionReceived;

        [DllImport("libc")]
        static extern int setsockopt(int socket, int level, int optionName, ref int optionValue, int optionLength);

        /// <summary>
        /// Binds the port and accepts connections until disposed. As on Windows, the port can be
        /// bound again while closed connections linger, but not by a second listener: so libc's
        /// SO_REUSEADDR, since Mono's ReuseAddress also sets SO_REUSEPORT.
        /// </summary>
        public Task BindServiceNameAsync(string localServiceName)
        {
            listener = new TcpListener(IPAddress.Loopback, int.Parse(localServiceName));
            int on = 1;
            setsockopt((int)listener.Server.Handle, 1, 2, ref on, sizeof(int)); // SOL_SOCKET, SO_REUSEADDR
            listener.Start();
            global::System.Console.Error.WriteLine("[stand-in] listening on 127.0.0.1:" + localServiceName);
            Task.Run(Accept);
            return Task.CompletedTask;
        }

        async Task Accept()
        {
            try
            {
                while (true)
                {
                    Socket socket = await listener.AcceptSocketAsync();
                    ConnectionReceived?.Invoke(this, new StreamSocketListenerConnectionReceivedEventArgs(new StreamSocket(socket)));
                }
            }
            catch (global::System.Exception)
            {
                // Disposed.
            }
        }

        public void Dispose()
        {
            listener?.Stop();
        }
    }
}
