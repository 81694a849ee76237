/*
 * Reads the wallpaper's kind from the registry, plus the background colour and each monitor's
 * picture through native calls. It folds them into one state string that decides whether anything
 * changed. The constructor does the first read. The event's accessors, under pollLock, start a
 * thread-pool timer when the first handler is added and cancel it when the last is removed. Poll
 * runs on that timer's thread, so properties change and the event fires there.
 */
using Quavilor.SecondScreen.Diagnostics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Windows.System.Threading;
using Windows.Win32;

namespace Quavilor.SecondScreen.Wallpaper
{
    /// <summary>
    /// The desktop wallpaper as Windows reports it: read when created, then polled every second
    /// while WallpaperSettingsChanged has handlers. A poll that finds a different kind, colour or
    /// picture list updates the properties and raises the event.
    /// </summary>
    public class WallpaperSettings
    {
        static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

        readonly object pollLock = new object();
        EventHandler wallpaperSettingsChanged;
        ThreadPoolTimer pollTimer;
        /// <summary>
        /// Null until the first read, so the constructor's read always counts as a change and fills
        /// the properties.
        /// </summary>
        string lastState;

        public WallpaperType Type { get; private set; }
        public Color BackgroundColor { get; private set; }
        public IList<WallpaperFile> WallpaperFiles { get; private set; }

        public WallpaperSettings()
        {
            Log.Write("(+)");
            // Unlike Poll, this first read does not catch exceptions; they reach the caller.
            Read();
        }

        public event EventHandler WallpaperSettingsChanged
        {
            add
            {
                lock (pollLock)
                {
                    wallpaperSettingsChanged += value;
                    // Only one timer exists, however many handlers are added.
                    if (pollTimer == null)
                    {
                        pollTimer = ThreadPoolTimer.CreatePeriodicTimer(timer => Poll(), PollInterval);
                    }
                }
            }
            remove
            {
                lock (pollLock)
                {
                    wallpaperSettingsChanged -= value;
                    // Removing the last handler leaves the delegate null, and that is what stops
                    // the timer.
                    if (wallpaperSettingsChanged == null && pollTimer != null)
                    {
                        pollTimer.Cancel();
                        pollTimer = null;
                    }
                }
            }
        }

        void Poll()
        {
            try
            {
                if (Read())
                {
                    Log.Write("(+) Type = " + Type);
                    // Handlers that need the UI thread must switch to it themselves.
                    wallpaperSettingsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the timer keeps running, so the next tick reads
                // again.
                Log.Write("Exception : " + e.Message);
            }
        }

        /// <summary>Reads the wallpaper; true when it differs from the previous read.</summary>
        bool Read()
        {
            string type = PInvoke.RegGetValue(@"Software\Quavilor\Wallpaper", "Type");
            // COLORREF is 0x00BBGGRR.
            uint colorRef = PInvoke.GetBackgroundColor();
            var files = new List<WallpaperFile>();
            uint count = PInvoke.GetMonitorDevicePathCount();
            for (uint i = 0; i < count; i++)
            {
                string monitor = PInvoke.GetMonitorDevicePathAt(i);
                files.Add(new WallpaperFile { MonitorDevicePath = monitor, FilePath = PInvoke.GetWallpaper(monitor) });
            }

            // Joins the type, the colour and each monitor>file pair with '|', so a change in any
            // of them, or in the monitor count, changes the string.
            string state = type + "|" + colorRef + "|" + string.Join("|", files.Select(x => x.MonitorDevicePath + ">" + x.FilePath));
            if (state == lastState)
            {
                return false;
            }

            lastState = state;
            // Enum.Parse accepts the value's name or its number as text; any other text throws.
            Type = (WallpaperType)Enum.Parse(typeof(WallpaperType), type);
            // The COLORREF 0x00336699 gives red 0x99, green 0x66 and blue 0x33.
            BackgroundColor = Color.FromArgb((int)(colorRef & 0xFF), (int)((colorRef >> 8) & 0xFF), (int)((colorRef >> 16) & 0xFF));
            // The list is replaced rather than changed, so a list a caller already holds keeps the
            // old entries.
            WallpaperFiles = files;
            return true;
        }
    }
}
