// Stand-in for Windows.UI.Notifications.ToastNotificationManager: there is no action center
// here, so shown toasts go to the log. A button is pressed by sending its arguments on standard
// input as {"ToastArguments":"<arguments>"}.
namespace Windows.UI.Notifications
{
    public static class ToastNotificationManager
    {
        public static ToastNotificationHistory History { get; } = new ToastNotificationHistory();

        public static ToastNotifier CreateToastNotifier()
        {
            return new ToastNotifier();
        }
    }
}
