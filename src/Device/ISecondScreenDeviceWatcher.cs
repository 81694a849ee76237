/*
 * A device source: handlers attach to the four events, then Start begins discovery and Stop ends
 * it. Additions carry a SecondScreenDevice, while removals and updates carry a
 * SecondScreenDeviceUpdate holding id, name and type.
 */
using Windows.Foundation;

namespace Quavilor.SecondScreen.Device
{
    public interface ISecondScreenDeviceWatcher
    {
        event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDevice> Added;
        event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Removed;
        event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceUpdate> Updated;
        event TypedEventHandler<ISecondScreenDeviceWatcher, SecondScreenDeviceResult> EnumerationCompleted;

        void Start();
        void Stop();
    }
}
