// Stand-in for Windows.Data.Xml.Dom.XmlDocument, over System.Xml.
namespace Windows.Data.Xml.Dom
{
    /// <summary>
    /// Only LoadXml exists here.
    /// </summary>
    public sealed class XmlDocument
    {
        internal global::System.Xml.XmlDocument Document { get; } = new global::System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            Document.LoadXml(xml);
        }
    }
}
