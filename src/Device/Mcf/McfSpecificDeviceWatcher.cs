using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Device.Mcf
{
    /// <summary>An MCF watcher that reports only the phone with the given MCF id.</summary>
    public class McfSpecificDeviceWatcher : McfDeviceWatcher
    {
        private McfSpecificDeviceWatcher(string mcfId) : base(mcfId)
        {
        }

        public static ISecondScreenDeviceWatcher CreateWatcher(string mcfId)
        {
            Log.Write("(+) mcfId = " + Log.MaskString(mcfId));
            return new McfSpecificDeviceWatcher(mcfId);
        }
    }
}
