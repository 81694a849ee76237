// Stand-in for Windows.ApplicationModel.Resources.ResourceLoader: reads the app's strings from
// Strings/en-US/Resources.resw beside the program.
using System;
using System.IO;
using System.Xml;

namespace Windows.ApplicationModel.Resources
{
    public sealed class ResourceLoader
    {
        readonly XmlDocument resources = new XmlDocument();

        ResourceLoader()
        {
            // Only en-US is read, whatever the user's language.
            resources.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings", "en-US", "Resources.resw"));
        }

        public static ResourceLoader GetForViewIndependentUse()
        {
            return new ResourceLoader();
        }

        public string GetString(string resource)
        {
            return resources.SelectSingleNode("/root/data[@name='" + resource + "']/value")?.InnerText ?? "";
        }
    }
}
