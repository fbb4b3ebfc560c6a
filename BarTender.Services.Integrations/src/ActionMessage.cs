/*
 * Records one message reported by an action, holding its action name, level and text, and rebuilds
 * such a message from XML through the framework Serializer.
 */
using System;
using System.Xml.Serialization;
using Seagull;
using Seagull.Framework.Serialization;

namespace BarTender.Services.Integrations
{
	[System.Serializable]
	[XmlRoot("Message")]
	public class ActionMessage
	{
		public ActionMessage()
		{
		}

		#region Properties

		[XmlElement]
		public string ActionName
        {
            get;
            set;
        }

		[XmlElement]
        public ActionMessageLevel Level
        {
            get;
            set;
		}

		[XmlElement]
        public string Text
        {
            get;
            set;
        }
        #endregion

		public static ActionMessage FromXML(string xml)
		{
			// Null or empty input throws ArgumentException before any parsing is attempted.
			if (string.IsNullOrEmpty(xml))
			{
                throw new ArgumentException("The xml string must not be empty or null.");
			}
						
			return Serializer.FromString<ActionMessage>(xml);
		}
	}
}
