// Stand-in for Windows.Storage.FileAccessMode.
namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read = 0,
        ReadWrite = 1
    }
}
