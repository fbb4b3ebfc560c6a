using System;
using BarTender.Services.Integrations;
using BarTender.Services.Integrations.Properties;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Actions
{
	/// <summary>
	/// Performs an ActionGroup for each record in a database record set. It is designed to be paired with the DatabaseQuery action. 
    /// With this action, you do not have to know in advance what the field names in the database recordset.
	/// </summary>
	[Serializable]
    [XmlRoot("ForEachDatabaseRecordAction")]
	public class ForEachDatabaseRecordAction : ActionGroup
	{
		/// <summary>
		/// Prefixes the DatabaseRecord names when defining new variables in the RunSet.Variables collection. 
		/// The environment variables will be defined with a name like this: 
		/// <FieldVariableNamePrefix><DatabaseRecordFieldName><FieldVariableNamePostfix>
		/// Defaults to: ""
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string FieldVariableNamePrefix { get; set; }


		/// <summary>
		/// Postfixes the DatabaseRecord names when defining new variables in the RunSet.Variables collection. 
		/// The environment variables will be defined with a name like this: 
		/// <FieldVariableNamePrefix><DatabaseRecordFieldName><FieldVariableNamePostfix>
		/// Defaults to: ""
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string FieldVariableNamePostfix { get; set; }


		/// <summary>
		/// This maintains the RecordSet container internally, to avoid heavy casting throughout this class.
		/// </summary>
		[XmlElement]
		private object _recordset;


		/// <summary>
		/// The RecordSet that drives this action.
		/// </summary>
		public object RecordSet
		{
			get { return _recordset; }
			set
			{
				// Only DbRecordSet or DataTarget are accepted; any other value, null included,
				// throws.
				if (!(value is DbRecordSet) && !(value is DataTarget))
				{
					throw new System.InvalidOperationException();
				}
				_recordset = value;
			}
		}


		/// <summary>
		/// The constructor of the ActionGroup that is executed for each record in the database record set
		/// </summary>
		public ForEachDatabaseRecordAction()
		{
			Name = Resources.DefaultValue_ForEachDatabaseRecordAction_Name;
			RecordSet = new DbRecordSet();
		}


		private const string _tagRecordset = "RecordSet";
		private const string _tagRecordsetSource = "RecordSet.DataTarget";

		/// <summary>
		/// Write the inner data needed for serialization.
		/// </summary>
		/// <param name="writer">writer object to use.</param>
		protected override void WriteMore(XmlWriter writer)
		{
			if (RecordSet is DbRecordSet)
			{
				writer.WriteStartElement(_tagRecordset);
				// The record set XML is written raw, without escaping, and must be well-formed on
				// its own.
				writer.WriteRaw(((DbRecordSet)RecordSet).ToXML());
				writer.WriteEndElement();
			}
			else if (RecordSet is DataTarget)
			{
				// The element is named RecordSet.DataTarget so ReadMore can tell it apart from the
				// RecordSet element.
				var xs = Seagull.Framework.Serialization.Serializer.GetXmlSerializer(typeof(DataTarget), _tagRecordsetSource);
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				// The empty prefix mapping stops the serializer from adding xmlns attributes to
				// the element.
				ns.Add("", ""); // Remove &xmlns properties
				xs.Serialize(writer, RecordSet, ns);
			}
		}

		/// <summary>
		/// Read the inner data during serialization.
		/// </summary>
		/// <param name="reader">reader to use</param>
		/// <returns>true if the method made any changes.</returns>
		protected override bool ReadMore(XmlReader reader)
		{
			switch (reader.Name)
			{
				case (_tagRecordset):
					{
						// ReadInnerXml moves the reader past the element, and the base loop then
						// calls Read again.
						String strRecordset = reader.ReadInnerXml();
						RecordSet = DbRecordSet.FromXML(strRecordset);
						return true;
					}
				case (_tagRecordsetSource):
					// Deserialize into a cached XmlSerializer to avoid multiple assembly creation.
					var xs = Seagull.Framework.Serialization.Serializer.GetXmlSerializer(typeof(DataTarget), _tagRecordsetSource);
					RecordSet = xs.Deserialize(reader);
					return true;
			}

			// Returning false tells the base loop that this element was not handled here.
			return false;
		}

		/// <summary>
		/// Read the derived attributes during serialization.
		/// </summary>
		/// <param name="reader">reader to use</param>
		protected override void OnSerializeReadDerivedXmlAttributes(XmlReader reader)
		{
			// Missing attributes become empty strings, matching the DefaultValue of "".
			this.FieldVariableNamePrefix = reader.GetAttribute("FieldVariableNamePrefix") ?? string.Empty;
			this.FieldVariableNamePostfix = reader.GetAttribute("FieldVariableNamePostfix") ?? string.Empty;
		}

		/// <summary>
		/// Write the derived attributes during serialization.
		/// </summary>
		/// <param name="writer">writer to use.</param>
		protected override void OnSerializeWriteDerivedXmlAttributes(XmlWriter writer)
		{
			if (!string.IsNullOrEmpty(this.FieldVariableNamePrefix))
			{
				writer.WriteAttributeString("FieldVariableNamePrefix", this.FieldVariableNamePrefix);
			}
			if (!string.IsNullOrEmpty(this.FieldVariableNamePostfix))
			{
				writer.WriteAttributeString("FieldVariableNamePostfix", this.FieldVariableNamePostfix);
			}
		}
	}
}
