// Stand-in for Windows.Devices.Usb.UsbDevice: the tablet on the USB cable (the machine file's
// "usb"). Opening it switches the tablet into its USB second-screen mode ("usb.open"), so a
// projection to it then runs over USB.
using System;
using System.Threading.Tasks;
using Stubs;

namespace Windows.Devices.Usb
{
    public sealed class UsbDevice
    {
        public static string GetDeviceSelector(Guid winUsbInterfaceClass)
        {
            return "System.DeviceInterface.WinUsb.DeviceInterfaceClasses:~~\"{" + winUsbInterfaceClass + "}\"";
        }

        /// <summary>Null when no device with that id is on the cable.</summary>
        public static Task<UsbDevice> FromIdAsync(string deviceId)
        {
            return Task.Run(() =>
            {
                if (Machine.Get<string>("usb.id") != deviceId)
                {
                    return null;
                }

                Machine.Set("usb.open", true);
                Console.Error.WriteLine("[stand-in] USB link open");
                return new UsbDevice();
            });
        }
    }
}
