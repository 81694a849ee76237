/*
 * Wraps a startIntent message parsed from a phone: its action and its raw extra data text.
 */
using System;
using Quavilor.SecondScreen.MCF.Message;

namespace Quavilor.SecondScreen.MCF
{
    public class StartIntentReceivedEventArgs : EventArgs
    {
        public StartIntentRequest Request { get; private set; }

        public StartIntentReceivedEventArgs(StartIntentRequest request)
        {
            Request = request;
        }
    }
}
