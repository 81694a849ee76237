// Stand-in for the SecondScreenService Windows service: a WCF ServiceHost on
// net.tcp://127.0.0.1:58303/SecondScreenService, started and stopped by the ServiceController
// stand-in. Its state outlives a stop, as a service's registry settings would.
using System;
using System.Collections.Concurrent;
using System.ServiceModel;

namespace Stubs.Services
{
    public class SecondScreenWindowsService : ISecondScreenService
    {
        const string Address = "net.tcp://127.0.0.1:58303/SecondScreenService";
        static readonly object hostLock = new object();
        static ServiceHost host;
        static readonly ConcurrentDictionary<string, bool> uibcEnabled = new ConcurrentDictionary<string, bool>();

        public static bool IsRunning
        {
            get { return host != null; }
        }

        public static bool IsLoopbackDriverInstalled { get; private set; }

        /// <summary>The last ChangeScaleRegistry call: "adapterLow adapterHigh targetId scaleIndex".</summary>
        public static string LastScaleChange { get; private set; }

        /// <summary>How many times logs were collected.</summary>
        public static int CollectedLogsCount { get; private set; }

        public static void Start()
        {
            lock (hostLock)
            {
                if (host != null)
                {
                    return;
                }
                var serviceHost = new ServiceHost(typeof(SecondScreenWindowsService));
                serviceHost.AddServiceEndpoint(typeof(ISecondScreenService), new NetTcpBinding(), Address);
                serviceHost.Open();
                host = serviceHost;
                Console.Error.WriteLine("[stand-in] SecondScreenService: listening on " + Address);
            }
        }

        public static void Stop()
        {
            lock (hostLock)
            {
                host?.Abort();
                host = null;
                Console.Error.WriteLine("[stand-in] SecondScreenService: stopped");
            }
        }

        public bool IsVideoPlaying()
        {
            return Machine.Get<bool>("videoPlaying");
        }

        public bool IsUibcEnabled(string deviceId)
        {
            bool enabled;
            return uibcEnabled.TryGetValue(deviceId, out enabled) && enabled;
        }

        public void EnableUibc(string deviceId)
        {
            Console.Error.WriteLine("[stand-in] SecondScreenService: UIBC enabled for " + deviceId);
            uibcEnabled[deviceId] = true;
        }

        public void ChangeScaleRegistry(uint adapterIdLowPart, uint adapterIdHighPart, uint targetId, int scaleIndex)
        {
            LastScaleChange = adapterIdLowPart + " " + adapterIdHighPart + " " + targetId + " " + scaleIndex;
            Console.Error.WriteLine("[stand-in] SecondScreenService: scale changed " + LastScaleChange);
        }

        public void InstallLoopbackDriver()
        {
            IsLoopbackDriverInstalled = true;
            Console.Error.WriteLine("[stand-in] SecondScreenService: loopback driver installed");
        }

        public void RemoveLoopbackDriver()
        {
            IsLoopbackDriverInstalled = false;
            Console.Error.WriteLine("[stand-in] SecondScreenService: loopback driver removed");
        }

        public void CollectLogs()
        {
            CollectedLogsCount++;
            Console.Error.WriteLine("[stand-in] SecondScreenService: logs collected (" + CollectedLogsCount + ")");
        }
    }
}
