// Stand-in for Windows.Storage.Streams.IInputStream: read through AsStreamForRead().
using System;

namespace Windows.Storage.Streams
{
    public interface IInputStream : IDisposable
    {
    }
}
