// Stand-in for Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation: this
// computer's name and maker, the machine file's "computer.name" and "computer.manufacturer".
using Stubs;

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    public sealed class EasClientDeviceInformation
    {
        public string FriendlyName { get; } = Machine.Get<string>("computer.name");
        public string SystemManufacturer { get; } = Machine.Get<string>("computer.manufacturer");
    }
}
