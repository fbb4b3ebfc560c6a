/*
 * Root DatabaseSetup XML element holding the connection list and the record sets, both created
 * empty by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Seagull.Data.XmlSerialization
{
  [XmlRoot("DatabaseSetup")]
  public class DatabaseSetupData
  {
    public DatabaseSetupData()
    {
      DatabaseConnections = new List<DatabaseConnectionData>();
      RecordSets = new List<RecordSetData>();
    }

    [XmlArray("DatabaseConnections")]
    public List<DatabaseConnectionData> DatabaseConnections { get; set; }

    /// <summary>
    /// The element name picks the item type, so RecordSet and MultiRecordSet entries share one list
    /// as RecordSetData and MultiRecordSetData.
    /// </summary>
    [XmlArray("RecordSets")]
    [XmlArrayItem(ElementName = "RecordSet", IsNullable = true, Type = typeof(RecordSetData))]
    [XmlArrayItem(ElementName = "MultiRecordSet", IsNullable = true, Type = typeof(MultiRecordSetData))]
    public List<RecordSetData> RecordSets { get; set; }
  }
}
