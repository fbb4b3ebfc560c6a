namespace Seagull.Data.XmlSerialization
{
	using System.Xml.Serialization;
	using Seagull.Data.Core;

	/// <summary>
	/// Class used to define Object to be used in engine
	/// </summary>
	[XmlType("Aliases")]
	public class AliasData
	{
		/// <summary>
		/// Gets or sets the Name of object set
		/// </summary>
		/// <value>Name</value>
		[XmlAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the Type of Alias set
		/// </summary>
		/// <value>Type</value>
		[XmlAttribute("Type")]
		public AliasType Type { get; set; }

		/// <summary>
		/// Gets or sets the Target of Alias set
		/// </summary>
		/// <value>Target</value>
		[XmlAttribute("Target")]
		public string Target { get; set; }
	}
}
