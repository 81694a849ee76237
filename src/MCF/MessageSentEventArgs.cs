/*
 * Carries the message for which SendSimpleMessage raised MessageSent, after the SDK reported no
 * failure.
 */
using System;
using Quavilor.SecondScreen.MCF.Message;

namespace Quavilor.SecondScreen.MCF
{
    /// <summary>A message that reached the phone.</summary>
    public class MessageSentEventArgs : EventArgs
    {
        public IMessage Message { get; private set; }

        public MessageSentEventArgs(IMessage message)
        {
            Message = message;
        }
    }
}
