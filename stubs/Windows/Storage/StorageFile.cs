// Stand-in for Windows.Storage.StorageFile, over a real file.
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public sealed class StorageFile
    {
        readonly string path;

        internal StorageFile(string path)
        {
            this.path = path;
        }

        public string Name
        {
            get { return Path.GetFileName(path); }
        }

        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            // Throws at the call, where Windows' async operation fails only when awaited.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The system cannot find the file specified.", path);
            }
            return Task.FromResult(new StorageFile(path));
        }

        public Task DeleteAsync()
        {
            // File.Delete ignores a missing file, where Windows' DeleteAsync fails.
            File.Delete(path);
            return Task.CompletedTask;
        }

        public Task<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            IRandomAccessStreamWithContentType stream = new FileRandomAccessStream(File.OpenRead(path));
            return Task.FromResult(stream);
        }

        public Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            FileStream fileStream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            IRandomAccessStream stream = new FileRandomAccessStream(fileStream);
            return Task.FromResult(stream);
        }
    }
}
