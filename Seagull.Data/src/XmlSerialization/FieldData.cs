/*
 * Maps a Field XML element whose name and type are both string attributes.
 */
using System.Xml.Serialization;
namespace Seagull.Data.XmlSerialization
{
  [XmlType("Field")]
  public class FieldData
  {
    [XmlAttribute("Name")]
    public string Name { get; set; }

    [XmlAttribute("Type")]
    public string Type { get; set; }
  }
}
