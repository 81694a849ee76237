using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.Networking.Sockets;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Connection
{
    /// <summary>
    /// The PC's end of the tablet link: listens on a TCP port and serves one tablet at a time.
    /// Packets are framed on the stream by their Content-Length header.
    /// </summary>
    public class TcpServer
    {
        readonly object writeLock = new object();
        StreamSocketListener listener;
        StreamSocket socket;
        Stream output;

        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<ReceivedEventArgs> Received;

        public static TcpServer Create()
        {
            Log.Write("(+)");

            return new TcpServer();
        }

        /// <summary>For a socket already connected: reading starts at once, without Connected.</summary>
        public static TcpServer Create(StreamSocket streamSocket)
        {
            Log.Write("(+)");

            var server = new TcpServer();
            server.Start(streamSocket);
            return server;
        }

        public void Listen(StreamSocketListener streamSocketListener)
        {
            Log.Write("(+)");

            listener = streamSocketListener;
            listener.ConnectionReceived += Listener_ConnectionReceived;
        }

        public async Task ListenAsync(string port)
        {
            Log.Write("(+) port = " + port);

            Listen(new StreamSocketListener());
            await listener.BindServiceNameAsync(port);
        }

        /// <summary>Frees the port; a connected tablet stays connected.</summary>
        public Task StopListenAsync()
        {
            Log.Write("(+)");

            if (listener != null)
            {
                listener.ConnectionReceived -= Listener_ConnectionReceived;
                listener.Dispose();
                listener = null;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes at once, so packets reach the tablet in call order. Without a tablet nothing is sent.
        /// </summary>
        public Task SendPacketAsync(string packet)
        {
            Log.Write("(+) " + packet.Split('\r')[0]);

            byte[] bytes = Encoding.UTF8.GetBytes(packet);
            try
            {
                lock (writeLock)
                {
                    output?.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception ex)
            {
                Log.Write("Exception : " + ex.Message);
            }

            return Task.CompletedTask;
        }

        /// <summary>Closes the connection; Disconnected follows.</summary>
        public void Disconnect()
        {
            Log.Write("(+)");

            socket?.Dispose();
        }

        void Listener_ConnectionReceived(StreamSocketListener sender, StreamSocketListenerConnectionReceivedEventArgs args)
        {
            Log.Write("(+)");

            if (socket != null)
            {
                Log.Write("A tablet is already connected.");
                args.Socket.Dispose();
                return;
            }

            Start(args.Socket);
            Connected?.Invoke(this, new ConnectedEventArgs());
        }

        /// <summary>Reads packets until the connection ends, then raises Disconnected.</summary>
        async void Start(StreamSocket streamSocket)
        {
            Log.Write("(+)");

            socket = streamSocket;
            output = socket.OutputStream.AsStreamForWrite();
            Stream input = socket.InputStream.AsStreamForRead();
            var data = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                int count;
                while ((count = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    data.AddRange(new ArraySegment<byte>(buffer, 0, count));
                    string packet;
                    while ((packet = TakePacket(data)) != null)
                    {
                        Received?.Invoke(this, new ReceivedEventArgs(packet));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("Exception : " + ex.Message);
            }

            lock (writeLock)
            {
                output = null;
            }

            streamSocket.Dispose();
            socket = null;
            Disconnected?.Invoke(this, new DisconnectedEventArgs());
        }

        /// <summary>
        /// Takes the first whole packet off the data: headers up to the first empty line (CRLF or
        /// LF), then Content-Length bytes of body. Null until all of it has arrived.
        /// </summary>
        internal static string TakePacket(List<byte> data)
        {
            for (int i = 1; i < data.Count; i++)
            {
                if (data[i] == '\n' && (data[i - 1] == '\n' || (i > 1 && data[i - 1] == '\r' && data[i - 2] == '\n')))
                {
                    Match match = Regex.Match(Encoding.UTF8.GetString(data.GetRange(0, i).ToArray()), @"^Content-Length:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    int length = i + 1 + (match.Success ? int.Parse(match.Groups[1].Value) : 0);
                    if (data.Count < length)
                    {
                        return null;
                    }

                    string packet = Encoding.UTF8.GetString(data.GetRange(0, length).ToArray());
                    data.RemoveRange(0, length);
                    return packet;
                }
            }

            return null;
        }
    }
}
