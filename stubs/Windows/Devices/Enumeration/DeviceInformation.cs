// Stand-in for Windows.Devices.Enumeration.DeviceInformation: a device found on the machine. The
// Miracast sinks in range are the machine file's "miracastSinks"; a sink's fields are its
// Properties.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        internal DeviceInformation(string id, string name, IReadOnlyDictionary<string, object> properties = null)
        {
            Id = id;
            Name = name;
            // Properties hold every field of the sink under its own JSON name, not the property
            // keys asked for in a query as on Windows.
            Properties = properties ?? new Dictionary<string, object>();
        }

        internal DeviceInformation(JObject sink) : this((string)sink["id"], (string)sink["name"], sink.ToObject<Dictionary<string, object>>())
        {
        }

        public string Id { get; }
        public string Name { get; }
        public IReadOnlyDictionary<string, object> Properties { get; }
        public DeviceInformationPairing Pairing => new DeviceInformationPairing(Id);

        /// <summary>Watchers here enumerate the Miracast sinks, whatever the filter.</summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter)
        {
            return new DeviceWatcher();
        }

        /// <summary>A WinUsb selector finds the tablet on the USB cable ("usb"); any other, the remote devices of the Miracast displays.</summary>
        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter)
        {
            var found = new List<DeviceInformation>();
            if (aqsFilter.Contains("WinUsb"))
            {
                var usb = (JObject)Machine.Get("usb");
                if (!string.IsNullOrEmpty((string)usb?["name"]))
                {
                    found.Add(new DeviceInformation((string)usb["id"], (string)usb["name"]));
                }
            }
            else
            {
                found.AddRange(Machine.Get("displays").Where(x => (bool?)x["isMiracast"] == true)
                    .Select(x => new DeviceInformation((string)x["remoteDeviceId"], (string)x["remoteDeviceName"])));
            }

            return Task.FromResult<IReadOnlyList<DeviceInformation>>(found);
        }

        /// <summary>The sink's index in "miracastSinks", or -1; the sink itself in sink.</summary>
        internal static int FindSink(string id, out JObject sink)
        {
            var sinks = Machine.Get("miracastSinks").Cast<JObject>().ToList();
            sink = sinks.FirstOrDefault(x => (string)x["id"] == id);
            return sinks.IndexOf(sink);
        }
    }

    /// <summary>
    /// A sink's "pairing" answers its next pairing: "Paired" (new, then "AlreadyPaired"),
    /// "AlreadyPaired" or "Failed". Unpairing turns "AlreadyPaired" back to "Paired".
    /// </summary>
    public sealed class DeviceInformationPairing
    {
        /// <summary>
        /// Only PairAsync and UnpairAsync exist here, with no IsPaired or CanPair.
        /// </summary>
        readonly string id;

        internal DeviceInformationPairing(string id)
        {
            this.id = id;
        }

        public Task<DevicePairingResult> PairAsync()
        {
            return Task.Run(() =>
            {
                int index = DeviceInformation.FindSink(id, out JObject sink);
                var status = index < 0 ? DevicePairingResultStatus.Failed : sink["pairing"].ToObject<DevicePairingResultStatus>();
                if (status == DevicePairingResultStatus.Paired)
                {
                    Machine.Set($"miracastSinks[{index}].pairing", "AlreadyPaired");
                }

                return new DevicePairingResult { Status = status };
            });
        }

        public Task<DeviceUnpairingResult> UnpairAsync()
        {
            return Task.Run(() =>
            {
                int index = DeviceInformation.FindSink(id, out JObject sink);
                if (index < 0 || (string)sink["pairing"] != "AlreadyPaired")
                {
                    return new DeviceUnpairingResult { Status = DeviceUnpairingResultStatus.AlreadyUnpaired };
                }

                Machine.Set($"miracastSinks[{index}].pairing", "Paired");
                return new DeviceUnpairingResult { Status = DeviceUnpairingResultStatus.Unpaired };
            });
        }
    }

    public sealed class DevicePairingResult
    {
        public DevicePairingResultStatus Status { get; internal set; }
    }

    public sealed class DeviceUnpairingResult
    {
        public DeviceUnpairingResultStatus Status { get; internal set; }
    }

    /// <summary>
    /// Only three of the Windows pairing statuses exist here.
    /// </summary>
    public enum DevicePairingResultStatus
    {
        Paired = 0,
        AlreadyPaired = 3,
        Failed = 19
    }

    /// <summary>
    /// Only two of the Windows unpairing statuses exist, so unpairing never reports a failure.
    /// </summary>
    public enum DeviceUnpairingResultStatus
    {
        Unpaired,
        AlreadyUnpaired
    }

    public sealed class DeviceInformationUpdate
    {
        internal DeviceInformationUpdate(DeviceInformation device)
        {
            Id = device.Id;
            // An update here carries every field of the sink; on Windows it carries only the
            // changed properties.
            Properties = device.Properties;
        }

        public string Id { get; }
        public IReadOnlyDictionary<string, object> Properties { get; }
    }
}
