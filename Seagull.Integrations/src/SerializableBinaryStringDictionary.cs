/*
 * A dictionary from names to SerializableString values that writes itself as Field elements, each
 * carrying a Name attribute, and reads the same shape back. ReadXml consumes the wrapper element
 * and hands each child to SerializableString.ReadXml, keyed by the child's Name attribute.
 * WriteXml skips entries with empty keys.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;

namespace Seagull.Integrations
{
    /// <summary>
    /// A dictionary, in which key is a variable name, and value is an instance of SerializableString.
    /// </summary>
    [Serializable]
    public class SerializableBinaryStringDictionary : Dictionary<string, SerializableString>, IXmlSerializable
    {
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            // An empty wrapper element is consumed and leaves the dictionary unchanged.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read(); // Read the start tag.

            while (reader.EOF == false)
            {
                if (reader.IsStartElement())
                {
                    string varName = reader.GetAttribute("Name");
                    // A missing Name becomes an empty key. Add throws on a duplicate key, so
                    // repeated names fail.
                    if (varName == null) varName = String.Empty;

                    var value = new SerializableString();
                    // The loop moves past each child only through this call.
                    value.ReadXml(reader);
                    Add(varName, value);
                }
                else
                {
                    // Consumes the wrapper's end tag, leaving the reader after it.
                    reader.Read(); // Read the end tag.
                    return;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            if (Count > 0)
            {
                foreach (KeyValuePair<string, SerializableString> kvp in this)
                {
                    // Entries with an empty key are dropped, so they do not survive a round trip.
                    if (String.IsNullOrEmpty(kvp.Key)) continue;

                    writer.WriteStartElement("Field");
                    writer.WriteAttributeString("Name", kvp.Key);

                    // An empty value still writes a Field with only its Name attribute.
                    if (!String.IsNullOrEmpty(kvp.Value))
                    {
                        kvp.Value.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }
            }
            return;
        }
        #endregion
    }
}
