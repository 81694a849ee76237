using Quavilor.SecondScreen.Diagnostics;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.UI.ViewManagement;

namespace Quavilor.SecondScreen.Device.Miracast
{
    /// <summary>
    /// Watches the Miracast sinks in range. A watcher that watches changes (the UI's list) keeps
    /// reporting sinks that appear, leave or change after its enumeration; otherwise (the search
    /// for the selected device) it makes one pass - Added for each sink, then EnumerationCompleted -
    /// and stops, so its owner starts a new one to scan again.
    /// </summary>
    public class MiracastDeviceWatcher : ISecondScreenDeviceWatcher
    {
        private readonly DeviceWatcher watcher;

        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDevice> Added;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Removed;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Updated;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> EnumerationCompleted;

        private MiracastDeviceWatcher(bool isWatchingChanges)
        {
            watcher = DeviceInformation.CreateWatcher(ProjectionManager.GetDeviceSelector());
            watcher.Added += (sender, info) => Added?.Invoke(this, new SecondScreenDevice(info.Id, info.Name, SecondScreenConnectionType.Miracast)
            {
                DeviceInformation = info,
                IsUsbSupported = info.Properties.TryGetValue("usbSupported", out object usb) && (bool)usb
            });
            watcher.EnumerationCompleted += (sender, args) =>
            {
                if (!isWatchingChanges)
                {
                    watcher.Stop();
                }

                EnumerationCompleted?.Invoke(this, SecondScreenDeviceResult.Success);
            };

            if (isWatchingChanges)
            {
                watcher.Removed += (sender, update) => Removed?.Invoke(this, ToUpdate(update));
                watcher.Updated += (sender, update) => Updated?.Invoke(this, ToUpdate(update));
            }
        }

        public static ISecondScreenDeviceWatcher CreateWatcher(bool isWatchingChanges)
        {
            Log.Write("(+) isWatchingChanges = " + isWatchingChanges);
            return new MiracastDeviceWatcher(isWatchingChanges);
        }

        public void Start()
        {
            Log.Write("(+)");
            watcher.Start();
        }

        public void Stop()
        {
            Log.Write("(+)");
            watcher.Stop();
        }

        private static SecondScreenDeviceUpdate ToUpdate(DeviceInformationUpdate update)
        {
            update.Properties.TryGetValue("name", out object name);
            return new SecondScreenDeviceUpdate { Id = update.Id, Name = name as string, Type = SecondScreenConnectionType.Miracast };
        }
    }
}
