// Stand-in for Windows.UI.ViewManagement.ProjectionManager: projecting to a sink of the machine
// file's "miracastSinks" adds its wireless display to "displays", switches the default audio
// device to the sink's, and brings the link up: "usb.connectedSinkId" when the USB link to that
// tablet is open (the display's remoteDeviceId then holds "AspInfra"), else "wifiDirect.inUse" (a
// Wi-Fi Direct sink must be paired). A sink's "projectionFailures" answers that many times with E_FAIL.
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.Devices.Enumeration;

namespace Windows.UI.ViewManagement
{
    public static class ProjectionManager
    {
        public static string GetDeviceSelector()
        {
            return "System.Devices.InterfaceClassGuid:=\"{0407d24e-53de-4c9a-9ba1-9ced54641188}\"";
        }

        public static Task StartProjectingAsync(int projectionViewId, int anchorViewId, DeviceInformation displayDeviceInfo)
        {
            return Task.Run(() =>
            {
                string id = displayDeviceInfo.Id;
                int index = DeviceInformation.FindSink(id, out JObject sink);
                if (index < 0)
                {
                    throw new COMException("Element not found", unchecked((int)0x80070490));
                }

                int failures = (int?)sink["projectionFailures"] ?? 0;
                if (failures > 0)
                {
                    Machine.Set($"miracastSinks[{index}].projectionFailures", failures - 1);
                    throw new COMException("Unspecified error", unchecked((int)0x80004005));
                }

                string name = (string)sink["name"];
                bool isUsb = Machine.Get<bool>("usb.open") && Machine.Get<string>("usb.name") == name;
                if (!isUsb && (string)sink["pairing"] != "AlreadyPaired")
                {
                    throw new COMException("The device is not connected", unchecked((int)0x8007048F));
                }

                var displays = (JArray)Machine.Get("displays");
                displays.Add(new JObject
                {
                    ["deviceName"] = "\\\\.\\DISPLAY" + (displays.Count + 1),
                    ["monitorDevicePath"] = "\\\\?\\DISPLAY#MIRACAST#" + (displays.Count + 1) + "#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}",
                    ["width"] = sink["width"],
                    ["height"] = sink["height"],
                    ["orientation"] = 0,
                    ["isMiracast"] = true,
                    ["isSecondScreen"] = sink["secondScreen"],
                    ["remoteDeviceId"] = isUsb ? id.Replace("WiFiDirect", "AspInfra") : id,
                    ["remoteDeviceName"] = name
                });
                Machine.Set("displays", displays);

                string audioId = "{0.0.0.00000000}.{" + name + "}";
                var audioDevices = (JArray)Machine.Get("audio.devices");
                audioDevices.Add(new JObject { ["id"] = audioId, ["name"] = name });
                Machine.Set("audio.devices", audioDevices);
                Machine.Set("audio.defaultRenderDeviceId", audioId);

                Machine.Set(isUsb ? "usb.connectedSinkId" : "wifiDirect.inUse", isUsb ? (object)id : true);
                Console.Error.WriteLine("[stand-in] projecting to " + name + (isUsb ? " over USB" : " over Wi-Fi Direct"));
            });
        }
    }
}
