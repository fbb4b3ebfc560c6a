/*
 * Carries the outcome of an action as named property values and print job messages, and
 * round-trips that outcome to XML through the framework Serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;

namespace BarTender.Services.Integrations
{
	[System.Serializable]
	[XmlRoot("ActionResult")]
	public class ActionResult
	{
		public ActionResult()
		{
			PropertiesDictionary = new VariableDictionary("Property");
			PrintJobMessages = new List<PrintMessage>();
		}

		/// <summary>
		/// The Properties of an ActionResult
		/// </summary>
		[XmlElement(ElementName = "Properties")]
		public VariableDictionary PropertiesDictionary{get; set;}


		/// <summary>
		/// The Properties of an ActionResult
		/// </summary>
		public object Properties
		{
			get
			{
				// Returns the same dictionary instance as PropertiesDictionary, only typed as
				// object.
				return this.PropertiesDictionary;
			}
		}

		/// <summary>
		/// Printmessages from a BarTender print job.
		/// </summary>
		[XmlArray("PrintJobMessages")]
		[XmlArrayItem("PrintJobMessages")]
		public List<PrintMessage> PrintJobMessages
		{
			get;
			set;
		}

		public string ToXml()
		{
			return Serializer.ToString(this);
		}

		public static ActionResult FromXML(string xml)
		{
			// Null or empty input throws ArgumentException before any parsing is attempted.
			if (string.IsNullOrEmpty(xml))
			{
				throw new ArgumentException("The xml string must not be empty or null.");
			}

			return Serializer.FromString<ActionResult>(xml);
		}

		/// <summary>
		/// Empty collections are omitted from the XML, because XmlSerializer calls these methods by
		/// name. Both read Count, so they rely on the properties still holding the instances the
		/// constructor created.
		/// </summary>
		public bool ShouldSerializePropertiesDictionary()
		{
			if(PropertiesDictionary.Count < 1)
				return false;
			else
				return true;
		}

		public bool ShouldSerializePrintJobMessages()
		{
			if (PrintJobMessages.Count < 1)
				return false;
			else
				return true;
		}
	}
}
