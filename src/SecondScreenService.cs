/*
 * Wraps a local Windows service and the net.tcp channel to it behind one lazily created instance.
 * StartSecondScreenServiceAsync finds the service, starts it if needed and stores the channel in a
 * static field that the forwarding methods use; StopSecondScreenService closes the channel, stops
 * the service and clears that field. Forwarding methods log and swallow exceptions, and with no
 * channel open they do nothing or return false, so callers must start the service first.
 */
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Wcf;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Quavilor.SecondScreen
{
    /// <summary>
    /// The class implements ISecondScreenService and also holds a channel of that same interface,
    /// so each method forwards one call and turns a missing channel or an exception into false or a
    /// no-op.
    /// </summary>
    public sealed class SecondScreenService : ISecondScreenService
    {
        const string SecondScreenServiceName = "SecondScreenService";

        /// <summary>
        /// Holds the last status read during start, or Stopped once StopSecondScreenService has
        /// run; StopSecondScreenService reads it to decide whether to stop the service.
        /// </summary>
        public ServiceControllerStatus ServiceStatus { get; private set; }

        /// <summary>
        /// Static, so all instances share one channel; null means not connected, and
        /// StopSecondScreenService resets it to null.
        /// </summary>
        static ISecondScreenService secondScreenService = null;
        /// <summary>
        /// Lazy creates the single instance on the first read of Current; in its default
        /// thread-safety mode, concurrent first reads get the same object.
        /// </summary>
        private static readonly Lazy<SecondScreenService> current = new Lazy<SecondScreenService>(() => new SecondScreenService());

        public static SecondScreenService Current
        {
            get { return current.Value; }
        }

        public bool IsVideoPlaying()
        {
            Log.Write("(+)");
            try
            {
                if (secondScreenService == null)
                {
                    return false;
                }

                return secondScreenService.IsVideoPlaying();
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
            return false;
        }

        public bool IsUibcEnabled(string deviceId)
        {
            Log.Write("(+)");
            try
            {
                if (secondScreenService == null)
                {
                    return false;
                }
                // A null or empty deviceId returns false without calling the service.
                if (string.IsNullOrEmpty(deviceId))
                {
                    return false;
                }
                return secondScreenService.IsUibcEnabled(deviceId);
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
            return false;
        }

        public void EnableUibc(string deviceId)
        {
            Log.Write("(+) deviceId = " + deviceId);
            try
            {
                // The null-conditional call makes this a silent no-op while no channel is open.
                secondScreenService?.EnableUibc(deviceId);
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        public void ChangeScaleRegistry(uint adapterIdLowPart, uint adapterIdHighPart, uint targetId, int scaleIndex)
        {
            Log.Write("(+) scaleIndex = " + scaleIndex);
            try
            {
                secondScreenService?.ChangeScaleRegistry(adapterIdLowPart, adapterIdHighPart, targetId, scaleIndex);
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        public void InstallLoopbackDriver()
        {
            Log.Write("(+)");
            try
            {
                secondScreenService?.InstallLoopbackDriver();
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        public void RemoveLoopbackDriver()
        {
            Log.Write("(+)");
            try
            {
                secondScreenService?.RemoveLoopbackDriver();
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        /// <summary>
        /// Returns to the caller at the first await; exceptions inside are already caught and
        /// logged by CollectLogsAsync.
        /// </summary>
        public async void CollectLogs()
        {
            await CollectLogsAsync();
        }

        public async Task CollectLogsAsync()
        {
            Log.Write("(+)");
            try
            {
                // If this call opened the connection, it closes it again and stops the service, so
                // the connection state is as it was before, even when the collection throws.
                bool isSelfStarted = false;

                // Starts the service only when no channel exists; if the start leaves the field
                // null, the call below does nothing, but the finally block still stops the
                // service.
                if (secondScreenService == null)
                {
                    isSelfStarted = true;
                    await this.StartSecondScreenServiceAsync();
                }

                try
                {
                    secondScreenService?.CollectLogs();
                }
                finally
                {
                    if (isSelfStarted)
                    {
                        this.StopSecondScreenService();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        public async Task StartSecondScreenServiceAsync()
        {
            Log.Write("(+)");
            try
            {
                // Already connected: returns without checking the service status again.
                if (secondScreenService != null)
                {
                    return;
                }

                await Task.Run(() =>
                {
                    const int ServiceStartTimeoutInSeconds = 5;

                    // Matches the exact service name; if it is not installed, this returns with no
                    // channel, so forwarding calls keep returning false.
                    var service = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == SecondScreenServiceName);
                    if (service == null)
                    {
                        return;
                    }

                    ServiceStatus = service.Status;
                    Log.Write("Status = " + ServiceStatus);

                    // A service that is Running or StartPending is not started again; in the
                    // StartPending case the channel is created without waiting for Running.
                    if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
                    {
                        service.Start(new string[] { "ServiceHost" });
                        // WaitForStatus throws a TimeoutException if Running is not reached within
                        // 5 seconds; it leaves Task.Run, is caught below, and the channel stays
                        // null.
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(ServiceStartTimeoutInSeconds));
                    }

                    ServiceStatus = service.Status;
                    Log.Write("Status = " + ServiceStatus);

                    // The channel is assigned last, so a non-null field means the lookup and any
                    // start got this far without an exception.
                    secondScreenService = NetTcpServiceClient.CreateChannel<ISecondScreenService>("net.tcp://127.0.0.1:58303/SecondScreenService");
                });
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
            Log.Write("(-)");
        }

        public void StopSecondScreenService()
        {
            Log.Write("(+) ServiceStatus = " + ServiceStatus);
            try
            {
                // Close and Abort each sit in their own try, so a failure in one does not skip the
                // other or the service stop.
                NetTcpServiceClient.Close();
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }

            try
            {
                NetTcpServiceClient.Abort();
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }

            try
            {
                if (ServiceStatus != ServiceControllerStatus.Stopped)
                {
                    // Set to Stopped before Stop is called, so a second StopSecondScreenService
                    // call skips stopping; if no matching service exists, the null-conditional
                    // skips Stop.
                    ServiceStatus = ServiceControllerStatus.Stopped;
                    ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == SecondScreenServiceName)?.Stop();
                }
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }

            // Cleared even when the steps above failed, so the next StartSecondScreenServiceAsync
            // opens a new channel.
            secondScreenService = null;
            Log.Write("(-)");
        }
    }
}
