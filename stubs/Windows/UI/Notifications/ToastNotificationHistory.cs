// Stand-in for Windows.UI.Notifications.ToastNotificationHistory: the app's shown toasts.
using System;

namespace Windows.UI.Notifications
{
    public sealed class ToastNotificationHistory
    {
        public void Clear()
        {
            Console.Error.WriteLine("[stand-in] toast history cleared");
        }
    }
}
