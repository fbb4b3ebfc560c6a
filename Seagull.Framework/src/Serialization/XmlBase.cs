using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Seagull.Framework.Serialization
{
    /// <summary>
    /// Writes an object of type T to an XML string and reads it back with XmlSerializer.
    /// </summary>
    public static class XmlBase<T> where T : class
    {
        public static string Serialize(T obj, XmlSerializerNamespaces namespaces, bool writeToDebug)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, obj, namespaces);
                }
                string xml = Encoding.UTF8.GetString(stream.ToArray());
                if (writeToDebug) { Debug.WriteLine(xml); }
                return xml;
            }
        }

        public static T Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
