/*
 * Maps a Join XML element, with the join method as an attribute and the condition as text.
 */
using System.Xml.Serialization;
using Seagull.Data.Core;
namespace Seagull.Data.XmlSerialization
{
  [XmlType("Join")]
  public class JoinData
  {
    [XmlAttribute("Type")]
    public JoinMethod Type { get; set; }

    [XmlText]
    public string Condition { get; set; }
  }
}
