using System;
using System.ServiceModel;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations
{
	/// <summary>
	/// Represents a file metadata item.
	/// </summary>
	[Serializable]
	[XmlRoot("Metadata")]
	public class IntegrationFileMetadata
	{
		public IntegrationFileMetadata()
		{
			// The dictionary is created with "Property" as its argument.
			this.PropertiesDictionary = new VariableDictionary("Property");
		}

		/// <summary>
		/// Gets or sets the value of the property.
		/// </summary>
		[XmlElement("Properties")]
		public VariableDictionary PropertiesDictionary { get; set; }

		/// <summary>
		/// Exposes the dictionary as object; it has no setter, so XmlSerializer skips it and only
		/// PropertiesDictionary is saved.
		/// </summary>
		public object Properties
		{
			get { return PropertiesDictionary; }
		}

		/// <summary>
		/// An empty Properties element is not written.
		/// </summary>
		public bool ShouldSerializePropertiesDictionary()
		{
			return this.PropertiesDictionary.Count >= 1;
		}
	}
}
