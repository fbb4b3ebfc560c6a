namespace Seagull.Data.XmlSerialization
{
	using System.Collections.Generic;
	using System.Xml.Serialization;

	/// <summary>
	/// Class used to define Database object to be used in engine
	/// </summary>
	[XmlType("RecordSet")]
	public class RecordSetData
	{
		/// <summary>
		/// Gets or sets the Name of the record set
		/// </summary>
		/// <value>Name</value>
		[XmlAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the connection of the record set
		/// </summary>
		/// <value>Connection</value>
		[XmlAttribute("Connection")]
		public string Connection { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether record set is primary
		/// </summary>
		/// <value>If true, the record set is primary</value>
		[XmlAttribute("Primary")]
		public bool Primary { get; set; }

		/// <summary>
		/// Gets or sets the select object defined for Select Command element
		/// </summary>
		/// <value>SelectCommand</value>
		[XmlElement("SelectCommand")]
		public SelectCommandData SelectCommand { get; set; }

		/// <summary>
		/// Gets or sets the fields defined for LastKnownSchema element
		/// </summary>
		/// <value>LastKnownSchema</value>
		[XmlArrayItem(ElementName = "Field", IsNullable = false, Type = typeof(FieldData))]
		[XmlArray("LastKnownSchema")]
		public FieldData[] LastKnownSchema
		{
			// The serializer reads this array copy; changes to the returned array do not reach
			// LastKnownSchemaFieldList.
			get
			{
				if(LastKnownSchemaFieldList == null)
				{
					return null;
				}

				return LastKnownSchemaFieldList.ToArray();
			}

			set
			{
				// A null array maps to a null list, so the LastKnownSchema element is left out
				// rather than written empty.
				if(value == null)
				{
					LastKnownSchemaFieldList = null;
					return;
				}

				// The incoming array is copied into a new list, so later changes to that array are
				// not seen.
				LastKnownSchemaFieldList = new List<FieldData>(value);
			}
		}

		/// <summary>
		/// Gets or sets LastKnownSchema in List&lt;FieldData&gt; format
		/// </summary>
		/// <value>LastKnownSchema List</value>
		[XmlIgnore]
		public List<FieldData> LastKnownSchemaFieldList { get; set; }

		/// <summary>
		/// Gets or sets the Alias for RecordSet.Alias
		/// </summary>
		/// <value>RecordSet.Alias</value>
		[XmlArray("Aliases")]
		[XmlArrayItem(ElementName = "Alias", IsNullable = false, Type = typeof(AliasData))]
		public AliasData[] Aliases
		{
			// Each get returns a new array built from AliasList; edit AliasList to change the
			// aliases.
			get
			{
				if(AliasList == null)
				{
					return null;
				}
				
				return AliasList.ToArray();
			}

			set
			{
				// Null keeps AliasList null instead of making an empty list, so callers must check
				// for null.
				if(value == null)
				{
					AliasList = null;
					return;
				}
				
				AliasList = new List<AliasData>(value);
			}
		}

		/// <summary>
		/// Gets or sets list of Alias objects
		/// </summary>
		/// <remarks>Data source Alias objects</remarks>
		/// <value>RecordSet.AliasData</value>
		[XmlIgnore]
		public List<AliasData> AliasList { get; set; }
	}
}
