using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Seagull.Integrations
{
  /// <summary>
  /// Serialized as a flat list of Field elements, each carrying the key in a Name attribute and the
  /// value as text; this must match what ReadXml expects.
  /// </summary>
  [Serializable]
  public class SerializableStringDictionary :
   Dictionary<string, string>, IXmlSerializable
  {
    /// <summary>
    /// This method is reserved and should not be used. When implementing the IXmlSerializable interface,
    /// you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a 
    /// custom schema is required, apply the XmlSchemaProviderAttribute to the class.
    /// </summary>
    /// <returns></returns>
    public XmlSchema GetSchema()
    {
      return null;
    }

    /// <summary>
    /// Generates an object from its XML representation.
    /// </summary>
    /// <param name="reader">The <see cref="System.Xml.XmlReader"/> stream from which the object is deserialized. </param>
    public void ReadXml(XmlReader reader)
    {
      reader.MoveToContent();
      // An empty wrapper element has no children, so it is consumed whole and the dictionary stays
      // unchanged.
      if (reader.IsEmptyElement)
      {
        reader.Read(); return;
      }
      reader.Read();

      while (!(reader.EOF))
      {
        if (reader.IsStartElement())
        {

          // add item via reading fromXml
          string name = reader.GetAttribute("Name");
          // A Field without a Name attribute is stored under the empty key, so a second such Field
          // makes Add throw on the duplicate key.
          if (name == null) name = string.Empty;
          reader.ReadStartElement();
          string value = reader.ReadContentAsString();
          if (value != null)
          {
            reader.ReadEndElement();
            this.Add(name, value);
          }
          else
          {
            throw new Exception();
          }
        }
        else
        {
          // The first non-start node after the entries is taken as the wrapper's end tag, so it is
          // consumed before returning to leave the reader past this element.
          reader.Read();
          return;
        }
      }
    }
    /// <summary>
    /// Converts an object into its XML representation.
    /// </summary>
    /// <param name="writer">The <see cref="System.Xml.XmlWriter"/> stream to which the object is serialized. </param>
    public void WriteXml(XmlWriter writer)
    {
      if (this.Count > 0)
      {
        foreach (KeyValuePair<string, string> item in this)
        {
          // Entries with null values are skipped, so they do not survive a write and read round
          // trip.
          if (item.Value != null)
          {
            writer.WriteStartElement("Field");
            writer.WriteAttributeString("Name", item.Key);
            writer.WriteString(item.Value);
            writer.WriteEndElement();
          }
        }
      }
    }

  }


}
