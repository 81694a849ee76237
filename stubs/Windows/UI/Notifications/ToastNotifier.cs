// Stand-in for Windows.UI.Notifications.ToastNotifier: Show writes the toast's texts and buttons
// to the log.
using System;
using System.Linq;
using System.Xml;

namespace Windows.UI.Notifications
{
    /// <summary>
    /// Has only Show; Windows' ToastNotifier also has Hide and Setting.
    /// </summary>
    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
            var document = notification.Content.Document;
            var texts = document.SelectNodes("//text").Cast<XmlNode>().Select(x => x.InnerText.Trim());
            var buttons = document.SelectNodes("//action").Cast<XmlElement>()
                .Select(x => "[" + x.GetAttribute("content") + " -> " + x.GetAttribute("arguments") + "]");
            Console.Error.WriteLine("[stand-in] toast: " + string.Join(" | ", texts) + " " + string.Join(" ", buttons));
        }
    }
}
