using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Settings;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Quavilor.SecondScreen.Tips
{
    /// <summary>
    /// The tip toast shown after a connection made outside the app (e.g. from Windows' Cast menu),
    /// pointing the user to connecting through the app.
    /// </summary>
    public class SecondScreenAppTips
    {
        private const string ToastXml =
            "<toast><visual><binding template=\"ToastGeneric\">" +
            "<text>Second Screen</text>" +
            "<text>Next time, connect your tablet from the Second Screen app to use touch, rotation and the screen saver.</text>" +
            "</binding></visual></toast>";

        /// <summary>
        /// The tip is needed until the user has connected through the app twice
        /// (ConnectionWithoutQuavilorAccountCount, counted up to 2 on each in-app connection).
        /// </summary>
        public bool IsShowRequired()
        {
            Log.Write("(+)");
            return SecondScreenSettings.ConnectionWithoutQuavilorAccountCount < 2;
        }

        public void Show()
        {
            Log.Write("(+)");

            var content = new XmlDocument();
            content.LoadXml(ToastXml);
            ToastNotificationManager.CreateToastNotifier().Show(new ToastNotification(content));
        }
    }
}
