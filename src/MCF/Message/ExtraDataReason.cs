namespace Quavilor.SecondScreen.MCF.Message
{
    /// <summary>
    /// A phone's reply in a start intent's extra data: Type "startResponse" or "stop", the
    /// phone's P2P device id and the reason ("Success", "Canceled", "SecondScreenInUse", ...).
    /// </summary>
    public class ExtraDataReason
    {
        public string Type { get; set; }
        public string DeviceId { get; set; }
        public string Reason { get; set; }
    }
}
