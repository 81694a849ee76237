/*
 * Reports wallpaper changes to the desktop callback. Registration creates a fresh
 * WallpaperSettings and subscribes to its change event, and each change runs
 * UpdateWallpaperSettings. For the image, video and parental-control-panel types, that first
 * copies each wallpaper file into a Wallpaper folder under local app data as an 800-pixel-wide
 * rescaled copy named after its monitor, then deletes every other file there. It then passes the
 * type and the background color, packed into one integer, to the callback.
 */
using Quavilor.SecondScreen.AppService;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Wallpaper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Quavilor.SecondScreen
{
    public class WallpaperService
    {
        /// <summary>
        /// Lazy creates the single instance on first access to Current.
        /// </summary>
        private static readonly Lazy<WallpaperService> current = new Lazy<WallpaperService>(() => new WallpaperService());
        public static WallpaperService Current => current.Value;

        /// <summary>
        /// Null before registration and after deregistration; UpdateWallpaperSettings and
        /// CopyWallpaperFiles return early while it is null.
        /// </summary>
        private WallpaperSettings wallpaperSettings;

        /// <summary>
        /// When null, changes are still processed and files still copied, but no one is notified.
        /// </summary>
        public ISecondScreenDesktopCallback DesktopCallback { get; set; }

        /// <summary>
        /// Callers cannot await this method, so every failure is caught and logged here instead of
        /// propagating.
        /// </summary>
        public async void UpdateWallpaperSettings()
        {
            Log.Write(Log.ENTER_MARK);
            try
            {
                if (wallpaperSettings == null)
                {
                    return;
                }

                // Any other type skips the copy and leaves the Wallpaper folder as it is.
                if (wallpaperSettings.Type == WallpaperType.Image ||
                    wallpaperSettings.Type == WallpaperType.Video ||
                    wallpaperSettings.Type == WallpaperType.ParentalControlPanel)
                {
                    await CopyWallpaperFiles();
                }

                // Packs the color as 0xRRGGBB and drops alpha; for example, R=255, G=128, B=0
                // gives 16711680 + 32768 + 0 = 16744448.
                int bgColor = (wallpaperSettings.BackgroundColor.R << 16) +
                                (wallpaperSettings.BackgroundColor.G << 8) +
                                (wallpaperSettings.BackgroundColor.B);

                DesktopCallback?.OnWallpaperSettingsChanged((int)wallpaperSettings.Type, bgColor);
            }
            catch (Exception ex)
            {
                Log.Write("Exception : " + ex.Message);
            }
        }

        public void RegisterWallpaperSettingsChangedEvent()
        {
            Log.Write(Log.ENTER_MARK);
            // Deregistering first ensures that calling this again never leaves an earlier settings
            // object subscribed.
            DeregisterWallpaperSettingsChangedEvent();

            wallpaperSettings = new WallpaperSettings();
            wallpaperSettings.WallpaperSettingsChanged += WallpaperSettings_WallpaperSettingsChanged;
        }

        public void DeregisterWallpaperSettingsChangedEvent()
        {
            Log.Write(Log.ENTER_MARK);
            if (wallpaperSettings == null)
            {
                return;
            }

            wallpaperSettings.WallpaperSettingsChanged -= WallpaperSettings_WallpaperSettingsChanged;
            wallpaperSettings = null;
        }

        private void WallpaperSettings_WallpaperSettingsChanged(object sender, EventArgs e)
        {
            Log.Write(Log.ENTER_MARK + " Type = " + wallpaperSettings.Type.ToString());

            UpdateWallpaperSettings();
        }

        private async Task CopyWallpaperFiles()
        {
            try
            {
                if (wallpaperSettings == null)
                {
                    return;
                }

                // OpenIfExists reuses the folder, so earlier copies stay until the cleanup pass
                // below.
                StorageFolder wallpaperFolder = await ApplicationData.Current.LocalFolder.CreateFolderAsync("Wallpaper", CreationCollisionOption.OpenIfExists);

                IList<WallpaperFile> wallpaperFiles = wallpaperSettings.WallpaperFiles;
                List<string> copiedFileNameList = new List<string>();

                foreach (var file in wallpaperFiles)
                {
                    // A missing source is skipped and not recorded, so any earlier copy under its
                    // name is removed by the cleanup.
                    if (!File.Exists(file.FilePath))
                    {
                        Log.Write("No file exists");
                        continue;
                    }
                    StorageFile sourceFile = await StorageFile.GetFileFromPathAsync(file.FilePath);

                    // Used when a file has no monitor path; otherwise the name is the monitor path
                    // with a fixed prefix and suffix removed.
                    string destFileName = "0000000#0";
                    if (!string.IsNullOrEmpty(file.MonitorDevicePath))
                    {
                        destFileName = file.MonitorDevicePath.Replace(@"\\?\DISPLAY#", "").Replace("#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}", "");
                    }
                    Log.Write($"destFileName = {destFileName}");

                    // ReplaceExisting overwrites, so if two entries map to the same name, only the
                    // last copy remains.
                    StorageFile destFile = await wallpaperFolder.CreateFileAsync(destFileName, CreationCollisionOption.ReplaceExisting);

                    await CopyResizedImageFile(sourceFile, destFile);
                    // A name is recorded even if resizing failed inside CopyResizedImageFile,
                    // which swallows its own errors after deleting the half-written file.
                    copiedFileNameList.Add(destFileName);
                }

                // Deletes every file whose name was not recorded in this pass, so the folder holds
                // only the current list's copies.
                var folderFiles = await wallpaperFolder.GetFilesAsync();

                foreach (var file in folderFiles)
                {
                    if (!copiedFileNameList.Any(x => x == file.Name))
                    {
                        await file.DeleteAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here stops the remaining copies and skips the cleanup pass.
                Log.Write("Exception : " + ex.Message);
            }
        }

        private async Task CopyResizedImageFile(StorageFile sourceFile, StorageFile destFile)
        {
            Log.Write(Log.ENTER_MARK);
            const int destWidth = 800;

            try
            {
                using (IRandomAccessStreamWithContentType inputStream = await sourceFile.OpenReadAsync())
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(inputStream);

                    using (var stream = await destFile.OpenAsync(FileAccessMode.ReadWrite))
                    {
                        // Transcoding keeps the source's image format while writing the scaled
                        // result into the destination stream.
                        var encoder = await BitmapEncoder.CreateForTranscodingAsync(stream, decoder);
                        // The scale fits the width to 800 and keeps the aspect ratio: 1920x1080
                        // gives a scale of about 0.4167 and an 800x450 output. Images narrower
                        // than 800 are scaled up.
                        float scale = destWidth / (float)decoder.PixelWidth;
                        encoder.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Linear;
                        encoder.BitmapTransform.ScaledWidth = (uint)(decoder.PixelWidth * scale);
                        encoder.BitmapTransform.ScaledHeight = (uint)(decoder.PixelHeight * scale);

                        await encoder.FlushAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("Exception : " + ex.Message);
                // The partly written file is deleted; if that delete throws, the exception escapes
                // to the catch in CopyWallpaperFiles.
                await destFile.DeleteAsync();
            }
        }
    }
}
