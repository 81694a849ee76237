/*
 * Empty EventArgs that TcpServer passes with Connected after accepting a tablet.
 */
using System;

namespace Quavilor.SecondScreen.Connection
{
    public class ConnectedEventArgs : EventArgs
    {
    }
}
