// Stand-in for the SecondScreenService Windows service: a WCF ServiceHost on
// net.tcp://127.0.0.1:58303/SecondScreenService, started and stopped by the ServiceController
// stand-in. Its state outlives a stop, as a service's registry settings would. The host is opened
// at the first start and kept for the life of the process (Mono's net.tcp listener ends the
// process when a host is closed); a stopped service refuses calls until it is started again.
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
        static volatile bool running;
        static readonly ConcurrentDictionary<string, bool> uibcEnabled = new ConcurrentDictionary<string, bool>();

        public static bool IsRunning
        {
            get { return running; }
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
                if (host == null)
                {
                    var serviceHost = new ServiceHost(typeof(SecondScreenWindowsService));
                    serviceHost.AddServiceEndpoint(typeof(ISecondScreenService), new NetTcpBinding(), Address);
                    serviceHost.Open();
                    host = serviceHost;
                    Console.Error.WriteLine("[stand-in] SecondScreenService: listening on " + Address);
                }
                running = true;
            }
        }

        public static void Stop()
        {
            running = false;
            Console.Error.WriteLine("[stand-in] SecondScreenService: stopped");
        }

        static void RefuseWhenStopped()
        {
            if (!running)
            {
                throw new FaultException("SecondScreenService is stopped");
            }
        }

        public bool IsVideoPlaying()
        {
            RefuseWhenStopped();
            return Machine.Get<bool>("videoPlaying");
        }

        public bool IsUibcEnabled(string deviceId)
        {
            RefuseWhenStopped();
            bool enabled;
            return uibcEnabled.TryGetValue(deviceId, out enabled) && enabled;
        }

        public void EnableUibc(string deviceId)
        {
            RefuseWhenStopped();
            Console.Error.WriteLine("[stand-in] SecondScreenService: UIBC enabled for " + deviceId);
            uibcEnabled[deviceId] = true;
        }

        public void ChangeScaleRegistry(uint adapterIdLowPart, uint adapterIdHighPart, uint targetId, int scaleIndex)
        {
            RefuseWhenStopped();
            LastScaleChange = adapterIdLowPart + " " + adapterIdHighPart + " " + targetId + " " + scaleIndex;
            Console.Error.WriteLine("[stand-in] SecondScreenService: scale changed " + LastScaleChange);
        }

        public void InstallLoopbackDriver()
        {
            RefuseWhenStopped();
            IsLoopbackDriverInstalled = true;
            Console.Error.WriteLine("[stand-in] SecondScreenService: loopback driver installed");
        }

        public void RemoveLoopbackDriver()
        {
            RefuseWhenStopped();
            IsLoopbackDriverInstalled = false;
            Console.Error.WriteLine("[stand-in] SecondScreenService: loopback driver removed");
        }

        public void CollectLogs()
        {
            RefuseWhenStopped();
            CollectedLogsCount++;
            Console.Error.WriteLine("[stand-in] SecondScreenService: logs collected (" + CollectedLogsCount + ")");
        }
    }
}
