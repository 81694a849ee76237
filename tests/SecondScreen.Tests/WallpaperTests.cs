/*
 * Checks that a wallpaper change on the stubbed machine leads WallpaperService to report type and
 * colour to the callback and refresh its per-monitor copies in the app's Wallpaper folder.
 * SaveWallpaper prepares the folder with a stale copy, registers for changes while the type is
 * Slideshow, then writes the new wallpaper with one path per monitor. Each copy is named by the
 * monitor's part of the device path, between "\\?\DISPLAY#" and the GUID suffix, and its size
 * shows the scaling.
 */
using Newtonsoft.Json.Linq;
using Stubs;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Windows.Storage;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    public class WallpaperTests
    {
        /// <summary>
        /// Appended to each monitor id to form its device path; it does not appear in the copy
        /// names.
        /// </summary>
        const string Guid = "#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}";
        static readonly string Folder = Path.Combine(ApplicationData.Current.LocalFolder.Path, "Wallpaper");

        static string Picture(string name, int width, int height, ImageFormat format)
        {
            // Written to the temp folder, outside the Wallpaper folder, so only the service's
            // copies land there.
            string path = Path.Combine(Path.GetTempPath(), name);
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.Save(path, format);
            }
            return path;
        }

        /// <summary>Puts a stale copy in the folder, registers as the start does, then saves a different wallpaper.</summary>
        static RecordingCallback SaveWallpaper(string type, params string[] monitorThenFile)
        {
            var callback = new RecordingCallback();
            WallpaperService.Current.DesktopCallback = callback;
            // Removing the folder first means only the stale file and files the service writes are
            // there.
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
            Directory.CreateDirectory(Folder);
            // A stale copy for a monitor that is not in the new settings; the Image test expects
            // it gone, the solid colour test expects it kept.
            File.WriteAllText(Path.Combine(Folder, "GONE#0"), "");
            // Slideshow is set before registering, so the Machine.Set below is a real change of
            // type.
            Machine.Set("wallpaper.type", "Slideshow");
            WallpaperService.Current.RegisterWallpaperSettingsChangedEvent();
            var monitors = new JArray();
            for (int i = 0; i < monitorThenFile.Length; i += 2)
            {
                // Pairs are read two at a time: monitor id, then picture path.
                monitors.Add(new JObject { ["monitorDevicePath"] = @"\\?\DISPLAY#" + monitorThenFile[i] + Guid, ["filePath"] = monitorThenFile[i + 1] });
            }
            Machine.Set("wallpaper", new JObject { ["type"] = type, ["backgroundColor"] = "#102030", ["monitors"] = monitors });
            return callback;
        }

        static Size CopySize(string name)
        {
            // Disposing the image releases the file lock that Image.FromFile holds.
            using (var image = Image.FromFile(Path.Combine(Folder, name)))
            {
                return image.Size;
            }
        }

        [Fact]
        public void NewWallpaperIsCopiedPerMonitorAt800Wide()
        {
            var callback = SaveWallpaper("Image",
                "QVL1#4&1", Picture("wall-a.jpg", 1920, 1080, ImageFormat.Jpeg),
                "QVL2#4&2", Picture("wall-b.png", 1280, 800, ImageFormat.Png));

            // Image is reported as type 0 and "#102030" as 0x102030.
            Assert.Equal(new object[] { 0, 0x102030 }, callback.WaitFor("OnWallpaperSettingsChanged")[0]);
            Assert.Equal(new[] { "QVL1#4&1", "QVL2#4&2" }, Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(x => x));
            // Copies keep the aspect ratio at 800 wide: 1080 × 800 / 1920 = 450.
            Assert.Equal(new Size(800, 450), CopySize("QVL1#4&1"));
            // 800 × 800 / 1280 = 500.
            Assert.Equal(new Size(800, 500), CopySize("QVL2#4&2"));
        }

        [Fact]
        public void MissingPictureIsSkipped()
        {
            var callback = SaveWallpaper("Image",
                "QVL1#4&1", Path.Combine(Path.GetTempPath(), "no-such-wall.jpg"),
                "QVL2#4&2", Picture("wall-b.png", 1280, 800, ImageFormat.Png));

            callback.WaitFor("OnWallpaperSettingsChanged");
            // The missing picture produces no copy, yet the other monitor still gets one and the
            // stale file is removed.
            Assert.Equal(new[] { "QVL2#4&2" }, Directory.GetFiles(Folder).Select(Path.GetFileName));
        }

        [Fact]
        public void SolidColourSendsOnlyTypeAndColour()
        {
            var callback = SaveWallpaper("SolidColor", "QVL1#4&1", Picture("wall-a.jpg", 1920, 1080, ImageFormat.Jpeg));

            Assert.Equal(new object[] { 1, 0x102030 }, callback.WaitFor("OnWallpaperSettingsChanged")[0]);
            // Solid colour is type 1 and copies no pictures; the stale file stays.
            Assert.Equal(new[] { "GONE#0" }, Directory.GetFiles(Folder).Select(Path.GetFileName));
        }

        [Fact]
        public void UpdateWallpaperSettingsSendsTheCurrentState()
        {
            var callback = SaveWallpaper("SolidColor");
            callback.WaitFor("OnWallpaperSettingsChanged");

            WallpaperService.Current.UpdateWallpaperSettings();

            // The second report comes from UpdateUibcSettings-style polling here:
            // UpdateWallpaperSettings sends the same type and colour again, so index 1 is that
            // call.
            Assert.Equal(new object[] { 1, 0x102030 }, callback.WaitFor("OnWallpaperSettingsChanged", 2)[1]);
        }
    }
}
