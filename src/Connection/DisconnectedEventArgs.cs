/*
 * Empty EventArgs that TcpServer passes with Disconnected once reading from the tablet ends.
 */
using System;

namespace Quavilor.SecondScreen.Connection
{
    public class DisconnectedEventArgs : EventArgs
    {
    }
}
