// Stand-in for Windows.Devices.Enumeration.DeviceWatcher over the machine file's "miracastSinks":
// Start reports each sink as Added and raises EnumerationCompleted when the Wi-Fi Direct scan
// ("wifiDirect.scanSeconds") has passed; while started, edits to the list raise Added, Removed
// and Updated.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    /// <summary>
    /// No Status property exists here.
    /// </summary>
    public sealed class DeviceWatcher
    {
        Dictionary<string, JObject> known = new Dictionary<string, JObject>();
        volatile bool isStarted;

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;

        internal DeviceWatcher()
        {
        }

        public void Start()
        {
            isStarted = true;
            Machine.Changed += Machine_Changed;
            Task.Run(async () =>
            {
                Refresh();
                await Task.Delay((int)(Machine.Get("wifiDirect.scanSeconds", 1.0) * 1000));
                if (isStarted)
                {
                    EnumerationCompleted?.Invoke(this, null);
                }
            });
        }

        /// <summary>
        /// Stop takes effect at once and raises nothing; on Windows the watcher goes through
        /// Stopping and raises a Stopped event.
        /// </summary>
        public void Stop()
        {
            isStarted = false;
            Machine.Changed -= Machine_Changed;
        }

        void Machine_Changed(object sender, string part)
        {
            if (part == "miracastSinks")
            {
                Refresh();
            }
        }

        void Refresh()
        {
            Dictionary<string, JObject> previous;
            Dictionary<string, JObject> sinks = Machine.Get("miracastSinks").Cast<JObject>().ToDictionary(x => (string)x["id"]);
            lock (this)
            {
                previous = known;
                known = sinks;
            }

            foreach (var gone in previous.Keys.Except(sinks.Keys))
            {
                Raise(Removed, new DeviceInformationUpdate(new DeviceInformation(previous[gone])));
            }

            foreach (var sink in sinks)
            {
                if (!previous.ContainsKey(sink.Key))
                {
                    Raise(Added, new DeviceInformation(sink.Value));
                }
                else if (!JToken.DeepEquals(sink.Value, previous[sink.Key]))
                {
                    Raise(Updated, new DeviceInformationUpdate(new DeviceInformation(sink.Value)));
                }
            }
        }

        void Raise<T>(TypedEventHandler<DeviceWatcher, T> handler, T args)
        {
            if (isStarted)
            {
                handler?.Invoke(this, args);
            }
        }
    }
}
