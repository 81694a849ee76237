// Stand-in for Windows.Storage.Streams.IOutputStream: written through AsStreamForWrite().
using System;

namespace Windows.Storage.Streams
{
    public interface IOutputStream : IDisposable
    {
    }
}
