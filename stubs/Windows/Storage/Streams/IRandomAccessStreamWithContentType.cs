// Stand-in for Windows.Storage.Streams.IRandomAccessStreamWithContentType.
namespace Windows.Storage.Streams
{
    /// <summary>
    /// Lacks the ContentType property of the Windows interface.
    /// </summary>
    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
    }
}
