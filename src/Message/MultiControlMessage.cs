using System;
using Newtonsoft.Json;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Projection;
using Windows.Win32;

namespace Quavilor.SecondScreen.Message
{
    /// <summary>
    /// Tells the MultiControl app the connection state through its message window: WM_COPYDATA
    /// with {"Type":"SecondScreen"|"LocalPc","State":..,"DeviceId":mcfId}. Nothing is sent when
    /// MultiControl has no window.
    /// </summary>
    public static class MultiControlMessage
    {
        private const string WindowClassName = "QuavilorMultiControlMessageWindow";

        /// <summary>
        /// MultiControl answers the MultiControlMediaConnection query with 1 while it holds a media
        /// connection; the answer is in ProjectionDevice.Current.MultiControlState when this returns.
        /// </summary>
        public static void SendConnectionState(ConnectionState state, string mcfId)
        {
            Log.Write("(+) state = " + state);

            IntPtr? answer = Send("SecondScreen", state, mcfId);
            if (state == ConnectionState.MultiControlMediaConnection && answer.HasValue)
            {
                ProjectionDevice.Current.MultiControlState = answer.Value == new IntPtr(1) ? ConnectionState.Connected : ConnectionState.Disconnected;
            }
        }

        public static void SendLocalPcConnectionState(ConnectionState state, string mcfId)
        {
            Log.Write("(+) state = " + state);
            Send("LocalPc", state, mcfId);
        }

        private static IntPtr? Send(string type, ConnectionState state, string mcfId)
        {
            Log.Write("(+)");

            IntPtr window = PInvoke.FindWindow(WindowClassName, null);
            if (window == IntPtr.Zero)
            {
                Log.Write("MultiControl is not running");
                return null;
            }

            string message = JsonConvert.SerializeObject(new { Type = type, State = state.ToString(), DeviceId = mcfId });
            return PInvoke.SendMessage(window, PInvoke.WM_COPYDATA, IntPtr.Zero, message);
        }
    }
}
