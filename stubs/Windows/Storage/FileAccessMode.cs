// Stand-in for Windows.Storage.FileAccessMode.
namespace Windows.Storage
{
    public enum FileAccessMode
    {
        ReadWrite = 1
    }
}
