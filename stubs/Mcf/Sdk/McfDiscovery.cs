// Stand-in for the maker's MCF SDK discovery: one discovery session that finds the phones in the
// machine file's "mcfPhones" (none while "mcfService.connected" is false) and follows the file's
// changes until stopped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Mcf.Sdk
{
    public class McfDiscovery
    {
        readonly Dictionary<string, McfDevice> found = new Dictionary<string, McfDevice>();
        bool running;

        public event Action<McfDevice> DeviceFound;
        public event Action<McfDevice> DeviceLost;

        /// <summary>Raised once after the first search: true when the service was reached.</summary>
        public event Action<bool> Completed;

        public void Start()
        {
            running = true;
            Machine.Changed += Machine_Changed;
            Task.Run(async () =>
            {
                await Task.Delay(50);
                bool connected = Search();
                if (running)
                {
                    Completed?.Invoke(connected);
                }
            });
        }

        public void Stop()
        {
            running = false;
            Machine.Changed -= Machine_Changed;
        }

        void Machine_Changed(object sender, string part)
        {
            if (part == "mcfPhones" || part == "mcfService")
            {
                Search();
            }
        }

        bool Search()
        {
            bool connected = Machine.Get("mcfService.connected", true);
            var phones = (connected ? Machine.Get<JArray>("mcfPhones", new JArray()) : new JArray()).Select(McfClient.ToDevice).ToList();
            lock (found)
            {
                foreach (var phone in phones.Where(x => running && !found.ContainsKey(x.DeviceId)))
                {
                    found[phone.DeviceId] = phone;
                    DeviceFound?.Invoke(phone);
                }

                foreach (var phone in found.Values.Where(x => running && !phones.Any(y => y.DeviceId == x.DeviceId)).ToList())
                {
                    found.Remove(phone.DeviceId);
                    DeviceLost?.Invoke(phone);
                }
            }

            return connected;
        }
    }
}
