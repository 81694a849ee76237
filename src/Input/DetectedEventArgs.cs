/*
 * Carries no data; the event itself signals that new PC input was seen.
 */
using System;

namespace Quavilor.SecondScreen.Input
{
    public class DetectedEventArgs : EventArgs
    {
    }
}
