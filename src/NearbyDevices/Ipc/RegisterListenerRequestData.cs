namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>{"action": "Register" | "Deregister"} (names or 0 / 1).</summary>
    public class RegisterListenerRequestData : IpcRequestData
    {
        public RegisterListenerRequestData(string data) : base(data)
        {
            // ToObject accepts either the enum's name or its number, so the request may send
            // "Register" or 0.
            Action = Json["action"].ToObject<RegisterListenerAction>();
        }

        public RegisterListenerAction Action { get; }
    }
}
