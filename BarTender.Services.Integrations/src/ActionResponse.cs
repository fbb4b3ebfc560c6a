using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

using Seagull.Framework.Serialization;

namespace BarTender.Services.Integrations
{

    /// <summary>
    /// Contains the results of an executed action.
    /// </summary>
    [XmlRoot("ActionResponse")]
    [Serializable]
    public class ActionResponse : IActionResponse
    {

        #region Constructor
        
        /// <summary>
        /// Each value set here must match its [DefaultValue] below. The serializer leaves out a
        /// member equal to its default, so a mismatch would reload that member with a different
        /// value.
        /// </summary>
        public ActionResponse()
        {
            Name = String.Empty;
            Enabled = true;
            LastErrorMessage = String.Empty;
            ConditionExpressionResult = true;
            ErrorCountSinceStart = 0;
            WarningCountSinceStart = 0;
            // The constructor always creates these three objects. The ShouldSerialize methods
            // below read Count on VariablesDictionary and Messages without a null check.
            VariablesDictionary = new VariableDictionary("Variable");
            Messages = new List<ActionMessage>();
            Result = new ActionResult();
        }

        #endregion

        #region Properties
        
        [XmlAttribute]
        [DefaultValue("")]
        public string Name { get; set; }

        /// <summary>
        /// This has no DefaultValue. ShouldSerializeID leaves it out only when it is Guid.Empty.
        /// </summary>
        [XmlAttribute]
        public Guid ID { get; set; }
        
        [XmlAttribute]
        [DefaultValue(true)]
        public bool Enabled { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string LastErrorMessage { get; set; }

        [XmlAttribute]
        public bool Validated { get; set; }

        [XmlAttribute]
        public IntegrationActionStatus ActionStatus { get; set; }

        [XmlAttribute, DefaultValue(0)]
        public int ErrorCountSinceStart { get; set; }

        [XmlAttribute, DefaultValue(0)]
        public int WarningCountSinceStart { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool ConditionExpressionResult { get; set; }

        [XmlElement("Variables")]
        public VariableDictionary VariablesDictionary { get; set; }

        /// <summary>
        /// This is a read-only object view of VariablesDictionary. It has no setter, so the XML
        /// serializer skips it; the data travels under the "Variables" element instead.
        /// </summary>
        public object Variables
        {
            get { return VariablesDictionary; }
        }

        [XmlElement("Result")]
        public ActionResult Result { get; set; }

        [XmlArray("Messages")]
        [XmlArrayItem("Message")]
        public List<ActionMessage> Messages { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the action response document in XML format.
        /// </summary>
        public string ToXml()
        {
            // A null root tag name is passed on to the serializer, which then chooses the root
            // name itself.
            return ToXml(null);
        }

        /// <summary>
        /// Returns the action response document in XML format.
        /// </summary>
        public string ToXml(string rootTagName)
        {
            return Seagull.Framework.Serialization.Serializer.ToString(this, rootTagName);
        }

        /// <summary>
        /// Converts the specified xml string to an object.
        /// </summary>
        public static T FromXML<T>(string xml)
        {
            // Null and empty input are rejected here, before they reach the serializer.
            if (String.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }

            return Seagull.Framework.Serialization.Serializer.FromString<T>(xml);
        }
        
        #endregion

        #region ShouldSerializeMember methods

        /// <summary>
        /// Returns whether the ID property should be serialized.
        /// </summary>
        public bool ShouldSerializeID()
        {
            return ID != Guid.Empty;
        }

        /// <summary>
        /// Returns whether the Result property should be serialized.
        /// </summary>
        public bool ShouldSerializeResult()
        {
            // Result is written only when the action ran to completion. For any other status the
            // element is left out, so the reader gets the ActionResult the constructor created.
            if (this.ActionStatus != IntegrationActionStatus.RanToCompletion)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns whether the VariablesDictionary property should be serialized.
        /// </summary>
        public bool ShouldSerializeVariablesDictionary()
        {
            // Assumes VariablesDictionary is not null. An empty dictionary writes no "Variables"
            // element at all.
            return VariablesDictionary.Count >= 1;
        }

        /// <summary>
        /// Returns whether the Messages property should be serialized.
        /// </summary>
        public bool ShouldSerializeMessages()
        {
            // Assumes Messages is not null. An empty list writes no "Messages" element.
            return Messages.Count >= 1;
        }

        #endregion

    }
}
