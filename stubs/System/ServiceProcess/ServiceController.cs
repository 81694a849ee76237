// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController): one
// installed service, SecondScreenService, run in this process by Stubs.Services.
using System.Threading;
using Stubs.Services;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            get { return SecondScreenWindowsService.IsRunning ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public static ServiceController[] GetServices()
        {
            // Only SecondScreenService is listed here; on Windows, GetServices returns every
            // installed service.
            return new[] { new ServiceController { ServiceName = "SecondScreenService" } };
        }

        public void Start(string[] args)
        {
            Console.Error.WriteLine("[stand-in] service manager: start " + ServiceName + " " + string.Join(" ", args));
            SecondScreenWindowsService.Start();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime deadline = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(100);
            }
        }

        public void Stop()
        {
            Console.Error.WriteLine("[stand-in] service manager: stop " + ServiceName);
            // The stop takes effect at once; on Windows a service can first report StopPending.
            SecondScreenWindowsService.Stop();
        }
    }
}
