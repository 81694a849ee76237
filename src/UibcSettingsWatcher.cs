/*
 * Polls the UIBC state of one device on a thread-pool timer and raises UibcSettingsChanged
 * whenever the value differs from the last one seen. StartWatcher reads a baseline and then starts
 * the timer; StopWatcher cancels it.
 */
using Quavilor.SecondScreen.Diagnostics;
using Windows.System.Threading;

namespace Quavilor.SecondScreen
{
    class UibcSettingsWatcher
    {
        public System.TimeSpan Interval { get; private set; }

        ThreadPoolTimer watcherTimer;
        public event System.EventHandler<bool> UibcSettingsChanged;

        string DeviceId;
        bool IsUibcEnabled;

        public static UibcSettingsWatcher Create(string deviceId, System.TimeSpan interval)
        {
            return new UibcSettingsWatcher(deviceId, interval);
        }

        UibcSettingsWatcher(string deviceId, System.TimeSpan interval)
        {
            this.DeviceId = deviceId;
            this.Interval = interval;
        }

        public void StartWatcher()
        {
            Log.Write("(+)");

            // The baseline keeps the first tick from firing without a real change; because the
            // query returns false when not connected, a later connection that reports true raises
            // the event with true.
            this.IsUibcEnabled = SecondScreenService.Current.IsUibcEnabled(DeviceId);

            this.StartWatcherTimer();
        }

        public void StopWatcher()
        {
            Log.Write("(+)");

            this.StopWatcherTimer();
        }

        void StartWatcherTimer()
        {
            Log.Write("(+)");

            // Cancels any earlier timer, so calling StartWatcher twice leaves one periodic timer.
            this.StopWatcherTimer();

            this.watcherTimer = ThreadPoolTimer.CreatePeriodicTimer((ThreadPoolTimer watcherTimer) =>
            {
                Log.Write("Trigger");

                bool isUibcEnabled = SecondScreenService.Current.IsUibcEnabled(DeviceId);

                // Example: the baseline is true, then the channel drops, the query returns false,
                // the event fires with false and the cached value becomes false.
                if (IsUibcEnabled != isUibcEnabled)
                {
                    // Handlers run on a thread-pool thread, before the cached value is updated.
                    UibcSettingsChanged?.Invoke(this, isUibcEnabled);

                    IsUibcEnabled = isUibcEnabled;
                }
            }, this.Interval);
        }

        void StopWatcherTimer()
        {
            Log.Write("(+)");

            if (this.watcherTimer == null)
            {
                return;
            }

            this.watcherTimer.Cancel();
            this.watcherTimer = null;
        }
    }
}
