using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Actions;
using Seagull.Framework.Serialization;
using System;

namespace BarTender.Services.Integrations
{
	/// <summary>
	/// The base class for data systems that hold data.
	/// </summary>
	[Serializable]
	public class DataSystem
	{
		/// <summary>
		/// Bytes value for deserialization and serialization.
		/// </summary>
		[DefaultValue((string)null)]
        [XmlIgnore]
		public virtual byte[] ValueBytes { get; set; }


		/// <summary>
		/// String value for deserialization and serialization.
		/// </summary>
		[XmlIgnore]
		public virtual SerializableString Value { get; set; }
	}


	/// <summary>
	/// Points to a web page.
	/// </summary>
	[Serializable]
	public class WebUrlDataSystem : DataSystem
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public WebUrlDataSystem()
		{
			// Starts empty so callers can add variables without checking for null.
			Variables = new SerializableStringDictionary();
		}

		/// <summary>
		/// Variable substitutions for %VariableName% text in the page pointed to by this URL.
		/// </summary>
		[XmlElement]
		public SerializableStringDictionary Variables { get; set; }
	}
}
