// The SecondScreenService Windows service's own copy of its WCF contract; WCF matches it with
// the program's copy by name (ISecondScreenService) and namespace (the default).
using System.ServiceModel;

namespace Stubs.Services
{
    [ServiceContract]
    public interface ISecondScreenService
    {
        [OperationContract]
        bool IsVideoPlaying();

        [OperationContract]
        bool IsUibcEnabled(string deviceId);

        [OperationContract]
        void EnableUibc(string deviceId);

        [OperationContract]
        void ChangeScaleRegistry(uint adapterIdLowPart, uint adapterIdHighPart, uint targetId, int scaleIndex);

        [OperationContract]
        void InstallLoopbackDriver();

        [OperationContract]
        void RemoveLoopbackDriver();

        [OperationContract]
        void CollectLogs();
    }
}
