/*
 * Pairs the phone that answered with its package check response. A CheckPackageResponseReceived
 * handler can then tell which device reported which version.
 */
using System;
using Mcf.Sdk;
using Quavilor.SecondScreen.MCF.Message;

namespace Quavilor.SecondScreen.MCF
{
    public class CheckPackageResponseReceivedEventArgs : EventArgs
    {
        public McfDevice Device { get; private set; }
        public CheckPackageResponse PackageResponse { get; private set; }

        public CheckPackageResponseReceivedEventArgs(McfDevice device, CheckPackageResponse packageResponse)
        {
            Device = device;
            PackageResponse = packageResponse;
        }
    }
}
