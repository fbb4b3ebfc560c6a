/*
 * Holds named properties for XML serialization under a Metadata root; the Properties element is
 * written only when the dictionary has at least one entry.
 */
using System;
using System.Xml.Serialization;
using Seagull.Framework;

namespace Seagull.Integrations
{
	[Serializable]
	[XmlRoot("Metadata")]
	public class IntegrationFileMetadata
	{
		public IntegrationFileMetadata()
		{
			PropertiesDictionary = new VariableDictionary("Property");
		}
		
		[XmlElement("Properties")]
		public VariableDictionary PropertiesDictionary
		{
			get; set;
		}
		
		/// <summary>
		/// Same dictionary typed as dynamic, so member lookups on it are resolved at runtime.
		/// </summary>
		public dynamic Properties
		{
			get { return PropertiesDictionary; }
		}
		
		public bool ShouldSerializePropertiesDictionary()
		{
			return PropertiesDictionary.Count >= 1;
		}
	}
}
