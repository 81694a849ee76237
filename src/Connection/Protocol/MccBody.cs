namespace Quavilor.SecondScreen.Connection.Protocol
{
    /// <summary>Tablet to PC: whether the tablet's link is slowed by its Wi-Fi (multi-channel concurrency).</summary>
    public class MccBody : IRtspBody
    {
        public const string Parameter = "mcc";

        public MccBody(bool isMcc)
        {
            IsMcc = isMcc;
        }

        public bool IsMcc { get; }

        public string Name => Parameter;

        public string Value => IsMcc ? "true" : "false";
    }
}
