using System;
using System.Collections.Generic;
using System.Linq;

using Seagull.Framework.FileIO;
using Seagull.Framework.Serialization;

using Seagull.Framework.Logging;
using Seagull.Integrations.LocalizationService;
using System.Xml.Serialization;

namespace Seagull.Integrations
{
    /// <summary>
    /// ActionResult is used to store the result messages and properties corresponding to an IAction's execution result.
    /// </summary>
    [Serializable]
    [XmlRoot("ActionResult")]
    public class ActionResult
    {
        public ActionResult()
        {
            // The element name "Property" is passed to VariableDictionary; what it controls is
            // decided inside that type.
            PropertiesDictionary = new VariableDictionary("Property");
            PrintJobMessages = new List<PrintMessage>();
        }

        /// <summary>
        /// <para>
        /// The member is used to store the results out of the message of actions which are implemented by [Extend Action].
        /// If the action is built in [Data Integrator] as Native Action, this member is not used to store action result.
        /// </para>
        /// </summary>
        [XmlElement("Properties")]
        public VariableDictionary PropertiesDictionary { get; set; }
        
        /// <summary>
        /// <para>
        /// The member is used to store the results out of the message of actions which are implemented by [Extend Action].
        /// If the action is built in [Data Integrator] as Native Action, this member is not used to store action result.
        /// </para>
        /// </summary>
        public dynamic Properties
        {
            // This is the same instance as PropertiesDictionary, exposed as object. It has no
            // setter, so XmlSerializer skips it and the data is written only once, under
            // "Properties".
            get { return this.PropertiesDictionary; }
        }

        /// <summary>
        /// To store all the messages of the actions in the [JobProject] whose messages output need postponed to the end of Job Message.
        /// This member stores the messages of [Chart Manager], [PrintManager],[PrintProject], [PrintJob] to the end of Job Message.
        /// </summary>
        [XmlArrayItem("PrintJobMessages")]
        [XmlArray("PrintJobMessages")]
        public List<PrintMessage> PrintJobMessages { get; set; }

        /// <summary>
        /// Format the members of class to an xml string. 
        /// </summary>
        /// <returns>If successful, there is an xml string returned, otherwise, throw an exception immediately.</returns>
        public string ToXml()
        {
            return Serializer.ToString(this);
        }

        /// <summary>
        /// Create an ActionResult object from an xml string. 
        /// </summary>
        /// <param name="xml">
        /// The string is in xml format, the xml data is able to be deserialized to an ActionResult object.
        /// </param>
        /// <returns>If successful, there is an ActionResult object returned, otherwise, throw an exception immediately.</returns>
        public static ActionResult FromXML(string xml)
        {
            // An empty or null string is rejected before deserializing, so callers get an
            // ArgumentException instead of an XML parser error.
            if (String.IsNullOrEmpty(xml)) { throw new ArgumentException(String.Format("The xml string must not be empty or null.")); }
            return Serializer.FromString<ActionResult>(xml);
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerializeX by naming convention, so an empty properties
        /// dictionary is left out of the XML. This assumes the property is never null; a null
        /// dictionary would throw here.
        /// </summary>
        public bool ShouldSerializePropertiesDictionary()
        {
            return PropertiesDictionary.Count >= 1;
        }

        /// <summary>
        /// The PrintJobMessages element is written only when at least one message exists. A null
        /// list would throw here rather than be skipped.
        /// </summary>
        public bool ShouldSerializePrintJobMessages()
        {
            return PrintJobMessages.Count >= 1;
        }
    }
}
