// Stand-in for Windows.Storage.Streams.FileRandomAccessStream, the stream a StorageFile opens:
// a FileStream that the Windows.Graphics.Imaging stand-ins read and write.
using System.IO;

namespace Windows.Storage.Streams
{
    public sealed class FileRandomAccessStream : IRandomAccessStreamWithContentType
    {
        internal FileStream Stream { get; }

        internal FileRandomAccessStream(FileStream stream)
        {
            Stream = stream;
        }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}
