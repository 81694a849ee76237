using System;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.SecondScreen.Diagnostics;
using Windows.Devices.Enumeration;
using Windows.Devices.Usb;

namespace Quavilor.SecondScreen.Usb
{
    public static class SecondScreenUsb
    {
        /// <summary>The WinUSB interface the tablet's second-screen side offers on the cable.</summary>
        private static readonly Guid SecondScreenInterfaceClass = new Guid("5f3c1e8a-6b2d-4a7e-9c41-2d8e7b0a9f13");

        /// <summary>
        /// Opens the USB link to the tablet on the cable when it is the device being connected,
        /// known by its watcher name or by the name the UI gave; the projection then runs over USB.
        /// </summary>
        public static async Task OpenUsb(string deviceName, string selectedDeviceName)
        {
            Log.Write("(+) deviceName = " + Log.MaskString(deviceName) + ", selectedDeviceName = " + Log.MaskString(selectedDeviceName));

            var devices = await DeviceInformation.FindAllAsync(UsbDevice.GetDeviceSelector(SecondScreenInterfaceClass));
            var tablet = devices.FirstOrDefault(x => x.Name == deviceName || x.Name == selectedDeviceName);
            if (tablet == null)
            {
                Log.Write("The device is not on USB.");
                return;
            }

            var usbDevice = await UsbDevice.FromIdAsync(tablet.Id);
            Log.Write("isOpened = " + (usbDevice != null));
        }
    }
}
