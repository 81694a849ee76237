// Stand-in for Windows.Storage.StorageFolder, over a real folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public sealed class StorageFolder
    {
        public string Path { get; }

        internal StorageFolder(string path)
        {
            Path = path;
        }

        /// <summary>Opens the folder, creating it if missing (the OpenIfExists behaviour).</summary>
        public Task<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            // Even ReplaceExisting keeps an existing folder and its files, which Windows would
            // replace.
            string path = global::System.IO.Path.Combine(Path, desiredName);
            Directory.CreateDirectory(path);
            return Task.FromResult(new StorageFolder(path));
        }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string path = global::System.IO.Path.Combine(Path, desiredName);
            if (options == CreationCollisionOption.ReplaceExisting || !File.Exists(path))
            {
                File.Create(path).Dispose();
            }
            return Task.FromResult(new StorageFile(path));
        }

        public Task<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            IReadOnlyList<StorageFile> files = Directory.GetFiles(Path).Select(x => new StorageFile(x)).ToList();
            return Task.FromResult(files);
        }
    }
}
