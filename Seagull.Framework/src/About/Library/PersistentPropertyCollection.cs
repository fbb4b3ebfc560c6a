using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Seagull.Framework.About.Library
{
    /// <summary>
    /// Named settings kept in an XML file: &lt;Property name="..."&gt;value&lt;/Property&gt; elements
    /// under the root that the derived class names.
    /// </summary>
    public class PersistentPropertyCollection
    {
        public PersistentPropertyCollection()
        {
            Properties = new List<PersistentProperty>();
        }

        [XmlElement("Property")]
        public List<PersistentProperty> Properties { get; set; }

        public static T Load<T>(string path) where T : PersistentPropertyCollection
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }

    public class PersistentProperty
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
