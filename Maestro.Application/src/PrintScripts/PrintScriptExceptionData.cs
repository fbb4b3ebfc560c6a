using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Security;
using System.IO;

namespace Maestro.Application.PrintScripts
{
	// This class holds a Printscript output XmlDocument, which is the same xml
	// used to generate an exception.  It is not a general xpath -> value
	// mechanism, only supports xpaths on the root level.
	public class PrintScriptExceptionData
	{
		XPathDocument _xmlDocument;
		XPathNavigator _navigator;

		public PrintScriptExceptionData(string xmlData)
		{
			StringReader stringReader = new StringReader(xmlData);
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// Prohibits DTDs and sets no resolver, so the script output cannot pull in external
			// entities.
			readerSettings.DtdProcessing = DtdProcessing.Prohibit;
			readerSettings.XmlResolver = null;
			_xmlDocument = new XPathDocument(XmlReader.Create(stringReader, readerSettings));
			_navigator = _xmlDocument.CreateNavigator();
		}
	
		public string GetProperty(string tag)
		{
			// Interpret tag
			string tagString = tag;
			string[] tokens = tagString.Split('.');

			// Move to root
			_navigator.MoveToRoot();

			// Root requested?
			if (tokens[0] == "XML")
			{
				return _navigator.OuterXml;
			}

			// Else, move to element
			if (_navigator.MoveToFollowing(tokens[0], ""))
			{
				// Example: "Error.Code" returns the Code attribute of the first Error element. If
				// that attribute is missing, the result is "".
				if ((tokens.Length > 1 && _navigator.MoveToAttribute(tokens[1], "")) || tokens.Length == 1)
				{
					// We found or tag matched
					return _navigator.InnerXml;
				}
			}

			return "";
		}
	}
}
