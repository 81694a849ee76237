namespace Quavilor.SecondScreen.NearbyDevices.Ipc
{
    /// <summary>The request kinds of the Nearby Devices IPC; the int is what the caller sends.</summary>
    public enum IpcType
    {
        IPC_TYPE_REQUEST_REGISTER_LISTENER = 1,
        IPC_TYPE_REQUEST_CHANGE_SETTINGS = 2,
        IPC_TYPE_REQUEST_CHECK_SETTINGS = 3,
        IPC_TYPE_REQUEST_GET_DEVICE_STATE = 4,
        IPC_TYPE_REQUEST_GET_ALL_DEVICE_STATE = 5,
        IPC_TYPE_REQUEST_CONNECT = 6,
        IPC_TYPE_REQUEST_DISCONNECT = 7,
        IPC_TYPE_REQUEST_GET_APP_VERSION = 8,
        IPC_TYPE_REQUEST_CONNECT_DISCONNECT_PRE = 9
    }
}
