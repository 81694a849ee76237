// Stand-in for System.ServiceProcess.ServiceControllerStatus (Mono's ServiceController throws on Linux).
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        Running = 4
    }
}
