/*
 * A string-keyed dictionary of SerializableString values with custom XML handling. Each entry
 * becomes a Field element that carries its key in a Name attribute, and SerializableString writes
 * the value itself. Entries with an empty key are skipped when writing, and an empty value
 * produces a Field with no content.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations
{
    [Serializable]
    public class SerializableBinaryStringDictionary : Dictionary<string, Seagull.Framework.Serialization.SerializableString>, IXmlSerializable
    {
        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null; //XmlSchema not supported
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.MoveToContent();

            // A self-closing element has no end tag, so reading past the start element is all that
            // is needed and the dictionary stays empty.
            if (reader.IsEmptyElement)
            {
                reader.Read(); //read past the start element
                return;
            }

            reader.Read(); //read past the start element - read past whitespace

            while (!reader.EOF)
            {
                // The loop relies on SerializableString.ReadXml advancing the reader past each
                // child element. The first node that is not a start element, normally the parent's
                // end tag, is consumed and ends the loop.
                if (reader.IsStartElement())
                {
                    string key = reader.GetAttribute("Name") ?? string.Empty;
                    Seagull.Framework.Serialization.SerializableString value = new Seagull.Framework.Serialization.SerializableString();
                    value.ReadXml(reader);
                    // A missing Name attribute becomes an empty key. Add throws ArgumentException
                    // when the same Name appears twice.
                    this.Add(key, value);
                }
                else
                {
                    reader.Read();
                    break;
                }
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (this.Count > 0)
            {
                foreach (KeyValuePair<string, Seagull.Framework.Serialization.SerializableString> deploymentVar in this)
                {
                    if (!string.IsNullOrEmpty(deploymentVar.Key))
                    {
                        writer.WriteStartElement("Field");
                        writer.WriteAttributeString("Name", deploymentVar.Key);

                        // The key is still written when the value is null or empty. Reading it
                        // back then yields a newly created SerializableString for that key.
                        if (!string.IsNullOrEmpty((string)deploymentVar.Value))
                        {
                            deploymentVar.Value.WriteXml(writer);
                        }

                        writer.WriteEndElement();
                    }
                }
            }
        }
        #endregion
    }
}
