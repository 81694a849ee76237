// Stand-in for System.IO.WindowsRuntimeStreamExtensions (System.Runtime.WindowsRuntime): a WinRT
// stream as a .NET Stream. Here the WinRT streams are a socket's, over its NetworkStream.
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream)
        {
            return ((StreamSocket.SocketStream)windowsRuntimeStream).Stream;
        }

        public static Stream AsStreamForWrite(this IOutputStream windowsRuntimeStream)
        {
            return ((StreamSocket.SocketStream)windowsRuntimeStream).Stream;
        }
    }
}
