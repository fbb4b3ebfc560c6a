/*
 * Gives a persistent property collection the XML root element name "Settings" for serialization.
 */
using System.Xml.Serialization;
using Seagull.Framework.About.Library;

namespace Seagull.Framework.About
{
	[XmlRoot("Settings")]
	public class AboutSettingsCollection : PersistentPropertyCollection
	{
	}
}
