namespace Seagull.Framework.XML
{
    using System.Xml;

    /// <summary>
    /// XmlDocument that resolves no external resources, so loaded text cannot pull in files or
    /// URLs through DTDs or external entities.
    /// </summary>
    public class SafeXmlDocument : XmlDocument
    {
        public SafeXmlDocument()
        {
            XmlResolver = null;
        }
    }
}
