// Stand-in for Windows.Storage.StorageFolder, over a real folder.
namespace Windows.Storage
{
    public sealed class StorageFolder
    {
        public string Path { get; }

        internal StorageFolder(string path)
        {
            Path = path;
        }
    }
}
