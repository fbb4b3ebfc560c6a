/*
 * Maps a DatabaseConnection XML element, where the name, type and credentials are attributes and
 * the element text is the connection string.
 */
using System.Xml.Serialization;
using Seagull.Data.Core;

namespace Seagull.Data.XmlSerialization
{
  [XmlType("DatabaseConnection")]
  public class DatabaseConnectionData
  {
    [XmlAttribute("Name")]
    public string Name { get; set; }

    [XmlAttribute("Type")]
    public ConnectionType Type { get; set; }

    [XmlAttribute("Credentials")]
    public string Credentials { get; set; }

    [XmlText]
    public string ConnectionString { get; set; }
  }
}
