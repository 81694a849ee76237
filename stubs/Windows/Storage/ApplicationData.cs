// Stand-in for Windows.Storage.ApplicationData: the app's local folder is a real folder under the
// user's local application data.
using System;
using System.IO;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; }

        ApplicationData()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Quavilor.SecondScreen", "LocalState");
            Directory.CreateDirectory(path);
            LocalFolder = new StorageFolder(path);
        }
    }
}
