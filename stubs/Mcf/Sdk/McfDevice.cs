// Stand-in for the maker's MCF SDK: a phone the SDK found or heard from.
namespace Mcf.Sdk
{
    public class McfDevice
    {
        public string DeviceId { get; private set; }
        public string Name { get; private set; }

        public McfDevice(string deviceId, string name)
        {
            DeviceId = deviceId;
            Name = name;
        }
    }
}
