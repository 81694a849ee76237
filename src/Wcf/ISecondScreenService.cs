using System.ServiceModel;

namespace Quavilor.SecondScreen.Wcf
{
    /// <summary>
    /// The WCF contract of the SecondScreenService Windows service. WCF matches it with the
    /// service's copy by its default name (ISecondScreenService) and namespace.
    /// </summary>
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
