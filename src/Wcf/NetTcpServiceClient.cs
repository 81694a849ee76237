using Quavilor.SecondScreen.Diagnostics;
using System.ServiceModel;

namespace Quavilor.SecondScreen.Wcf
{
    /// <summary>
    /// Holds the one channel factory to the local service. The channel opens on its first call.
    /// </summary>
    public static class NetTcpServiceClient
    {
        static ChannelFactory factory;

        public static T CreateChannel<T>(string address)
        {
            Log.Write("(+)");
            var channelFactory = new ChannelFactory<T>(new NetTcpBinding(), new EndpointAddress(address));
            // The replaced factory is dropped: under Mono an idle channel left open stalls the
            // service host's accept loop, and every later call waits forever.
            factory?.Abort();
            factory = channelFactory;
            return channelFactory.CreateChannel();
        }

        public static void Close()
        {
            Log.Write("(+)");
            factory?.Close();
        }

        /// <summary>
        /// Drops the factory whatever its state, so it also cleans up after a Close that threw.
        /// </summary>
        public static void Abort()
        {
            Log.Write("(+)");
            factory?.Abort();
            factory = null;
        }
    }
}
