/*
 * Adapts an McfDiscovery to the watcher interface: each found or lost device becomes Added or
 * Removed, and the completion flag becomes a result. Start stops any running discovery, builds a
 * new one with its handlers, stores it and raises McfManager's discovering flag before starting
 * it. Stop atomically swaps the stored discovery out, so only one caller stops it and clears the
 * flag. An optional id filter limits which devices are reported.
 */
using System.Threading;
using Mcf.Sdk;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.MCF;
using Windows.Foundation;

namespace Quavilor.SecondScreen.Device.Mcf
{
    /// <summary>
    /// Finds phones through MCF discovery. Each Start begins a fresh enumeration (all phones are
    /// added again); while running, McfManager.IsDiscovering is true.
    /// </summary>
    public class McfDeviceWatcher : ISecondScreenDeviceWatcher
    {
        /// <summary>
        /// Compared with == to each DeviceId, which is ordinal, so case must match exactly.
        /// </summary>
        private readonly string mcfId;
        /// <summary>
        /// The discovery currently running, or null; Stop swaps it out atomically.
        /// </summary>
        private McfDiscovery discovery;

        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDevice> Added;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Removed;
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> EnumerationCompleted;

        /// <summary>MCF discovery reports no updates.</summary>
        public event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Updated
        {
            // The accessors discard the handler, so subscribers are never stored and never called.
            add { }
            remove { }
        }

        /// <summary>mcfId null watches every phone; otherwise only that one.</summary>
        protected McfDeviceWatcher(string mcfId)
        {
            this.mcfId = mcfId;
        }

        public static ISecondScreenDeviceWatcher CreateWatcher()
        {
            Log.Write("(+)");
            return new McfDeviceWatcher(null);
        }

        public void Start()
        {
            Log.Write("(+)");

            // Ends any running discovery and clears its flag before a new one replaces it.
            Stop();
            var newDiscovery = new McfDiscovery();
            newDiscovery.DeviceFound += device =>
            {
                if (IsWatched(device))
                {
                    Added?.Invoke(this, new SecondScreenDevice(device.DeviceId, device.Name, SecondScreenConnectionType.Mcf));
                }
            };
            newDiscovery.DeviceLost += device =>
            {
                if (IsWatched(device))
                {
                    Removed?.Invoke(this, new SecondScreenDeviceUpdate { Id = device.DeviceId, Name = device.Name, Type = SecondScreenConnectionType.Mcf });
                }
            };
            // A true flag reports Success, and false reports Aborted.
            newDiscovery.Completed += isConnected =>
                EnumerationCompleted?.Invoke(this, isConnected ? SecondScreenDeviceResult.Success : SecondScreenDeviceResult.Aborted);

            // Stored before Start, so a Stop arriving during startup finds and stops this
            // discovery.
            discovery = newDiscovery;
            McfManager.Current.SetDiscovering(true);
            newDiscovery.Start();
        }

        public void Stop()
        {
            Log.Write("(+)");

            // Exchange lets exactly one caller take the discovery; a second Stop gets null and
            // leaves the flag alone, keeping the true and false calls paired.
            var oldDiscovery = Interlocked.Exchange(ref discovery, null);
            if (oldDiscovery != null)
            {
                oldDiscovery.Stop();
                McfManager.Current.SetDiscovering(false);
            }
        }

        private bool IsWatched(McfDevice device)
        {
            // With mcfId "a1b2c3d4", only that DeviceId passes; with null, every device passes.
            return mcfId == null || device.DeviceId == mcfId;
        }
    }
}
