// Stand-in for Windows.Storage.Streams.IRandomAccessStream.
using System;

namespace Windows.Storage.Streams
{
    /// <summary>
    /// Empty, unlike the Windows interface with Size, Position and Seek.
    /// </summary>
    public interface IRandomAccessStream : IDisposable
    {
    }
}
