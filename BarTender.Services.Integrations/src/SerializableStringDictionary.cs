/*
 * A string-to-string dictionary that XmlSerializer can write and read through IXmlSerializable.
 * Each entry is stored as a Field element whose Name attribute holds the key and whose text holds
 * the value. For example, key Accept with value text/xml becomes a Field named Accept containing
 * text/xml.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations
{

    [Serializable()]
    public class SerializableStringDictionary : Dictionary<string, string>, IXmlSerializable
    {
        #region IXmlSerializable Members
        /// <summary>
        /// GetSchema
        /// </summary>
        /// <returns>XmlSchema</returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// ReadXml
        /// </summary>
        /// <param name="reader">XmlReader</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.MoveToContent();
            // An empty wrapper element means there are no entries. Reading past it leaves the
            // reader where the serializer expects it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.Read();

            while (!reader.EOF)
            {
                if (reader.IsStartElement())
                {
                    // A Field without a Name attribute is stored under the empty-string key.
                    string key = reader.GetAttribute("Name");
                    if (key == null)
                    {
                        key = string.Empty;
                    }

                    reader.ReadStartElement();
                    string value = reader.ReadContentAsString();
                    if (value != null)
                    {
                        reader.ReadEndElement();
                        // Dictionary.Add throws on a key that is already present, so two fields
                        // with the same name fail the whole read.
                        base.Add(key, value);
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    // The first node that is not a start element is taken as the wrapper's end
                    // tag. Consuming it and stopping hands the reader back positioned after this
                    // element.
                    reader.Read();
                    break;
                }
            }
        }

        /// <summary>
        /// WriteXml
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            if (base.Count > 0)
            {
                foreach (KeyValuePair<string, string> field in this)
                {
                    // Entries whose value is null are skipped, so they do not survive a write and
                    // read back.
                    if (field.Value != null)
                    {
                        writer.WriteStartElement("Field");
                        writer.WriteAttributeString("Name", field.Key);
                        writer.WriteString(field.Value);
                        writer.WriteEndElement();
                    }
                }
            }
        }
        #endregion
    }

}
