/*
 * Checks that SecondScreenService forwards calls to the stubbed SecondScreenWindowsService once it
 * is started, and that stopping it ends the service and its answers. Log collection without a
 * connection should start the service, collect once and stop it again. ProjectionDevice's UIBC
 * setting reports are checked against a sink id planted by reflection, both from the watcher and
 * on request.
 */
using Quavilor.SecondScreen.Projection;
using Stubs;
using Stubs.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Process-wide singleton, reset before each test through the callback field.
        /// </summary>
        static SecondScreenService Service => SecondScreenService.Current;

        readonly RecordingCallback callback = TestSupport.Reset();

        /// <summary>Stands for a connected sink: the id ProjectionDevice keeps for the connection.</summary>
        static string ConnectSink()
        {
            // The GUID keeps the id different in every test.
            string id = @"\\?\DISPLAYMIRRORING#WiFiDirect#" + Guid.NewGuid();
            // Set through reflection, so ProjectionDevice sees this id as its connected sink
            // without a real projection.
            typeof(ProjectionDevice).GetProperty("ConnectedMiracastDeviceId").SetValue(ProjectionDevice.Current, id);
            return id;
        }

        [Fact]
        public async Task CallsReachTheStartedService()
        {
            string id = Guid.NewGuid().ToString();
            // The stubbed machine reports video as playing; IsVideoPlaying reads it through the
            // running service.
            Machine.Set("videoPlaying", true);
            await Service.StartSecondScreenServiceAsync();

            Service.EnableUibc(id);
            Service.ChangeScaleRegistry(1, 2, 3, 150);
            Service.InstallLoopbackDriver();

            Assert.True(Service.IsUibcEnabled(id));
            // Only the id that was enabled counts; an empty id reports false.
            Assert.False(Service.IsUibcEnabled(""));
            Assert.True(Service.IsVideoPlaying());
            // The stub records the four arguments joined by spaces.
            Assert.Equal("1 2 3 150", SecondScreenWindowsService.LastScaleChange);
            Assert.True(SecondScreenWindowsService.IsLoopbackDriverInstalled);
            Service.RemoveLoopbackDriver();
            Assert.False(SecondScreenWindowsService.IsLoopbackDriverInstalled);
            Service.StopSecondScreenService();
        }

        [Fact]
        public async Task StopClosesTheChannelAndStopsTheService()
        {
            Machine.Set("videoPlaying", true);
            await Service.StartSecondScreenServiceAsync();

            Service.StopSecondScreenService();

            Assert.False(SecondScreenWindowsService.IsRunning);
            // The machine still says video is playing, so false here means the answer depends on
            // the service running.
            Assert.False(Service.IsVideoPlaying());
        }

        [Fact]
        public async Task CollectLogsWithoutConnectionStartsCollectsAndStops()
        {
            // A baseline, since the stub's count carries over between tests.
            int collected = SecondScreenWindowsService.CollectedLogsCount;

            await Service.CollectLogsAsync();

            Assert.Equal(collected + 1, SecondScreenWindowsService.CollectedLogsCount);
            Assert.False(SecondScreenWindowsService.IsRunning);
        }

        [Fact]
        public async Task UibcWatcherReportsTheConnectedDeviceChangeUntilDeregistered()
        {
            string id = ConnectSink();
            await Service.StartSecondScreenServiceAsync();
            // The watcher must be registered before EnableUibc, or the change is not reported.
            ProjectionDevice.Current.RegisterUibcSettingWatcher(1);

            Service.EnableUibc(id);
            // Enabling UIBC for the connected sink reports true.
            Assert.True((bool)callback.WaitFor("OnUibcSettingsChanged")[0][0]);

            ProjectionDevice.Current.DeregisterUibcSettingWatcher();
            Service.StopSecondScreenService();
            // Leaves time for any late report, so Single proves nothing arrived after
            // deregistering.
            Thread.Sleep(1500);
            Assert.Single(callback.Calls("OnUibcSettingsChanged"));
        }

        [Fact]
        public async Task UpdateUibcSettingsReportsTheCurrentState()
        {
            string id = ConnectSink();
            await Service.StartSecondScreenServiceAsync();
            Service.EnableUibc(id);

            ProjectionDevice.Current.UpdateUibcSettings();

            // Read with Calls, not WaitFor, so the report must have been made before
            // UpdateUibcSettings returned.
            Assert.True((bool)callback.Calls("OnUibcSettingsChanged")[0][0]);
            Service.StopSecondScreenService();
        }
    }
}
