/*
 * A record set that combines the child record sets from its RecordSets array, linked by one Join
 * element or a Joins array.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Seagull.Data.XmlSerialization
{
  [XmlType("MultiRecordSet")]
  public class MultiRecordSetData : RecordSetData
  {
    public MultiRecordSetData()
    {
      RecordSets = new List<RecordSetData>();
    }

    [XmlElement("Join")]
    public JoinData Join { get; set; }

    /// <summary>
    /// Not created by the constructor, so this stays null unless the XML supplies it.
    /// </summary>
    [XmlArray("Joins")]
    public List<JoinData> Joins { get; set; }

    [XmlArray("RecordSets")]
    public List<RecordSetData> RecordSets { get; set; }
  }
}
