using System;

namespace Quavilor.SecondScreen.Connection
{
    public class ReceivedEventArgs : EventArgs
    {
        public ReceivedEventArgs(string packet)
        {
            Packet = packet;
        }

        /// <summary>One whole packet as the tablet sent it.</summary>
        public string Packet { get; }
    }
}
