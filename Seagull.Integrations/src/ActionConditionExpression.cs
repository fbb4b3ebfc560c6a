namespace Seagull.Integrations
{
    using Seagull.Repository;
    using Seagull.Repository.FileTargets;
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Properties = Seagull.Integrations.Properties;

    /// <summary>
    /// Represents an action condition expression and language. 
    /// </summary>
    [Serializable]
    public class ActionConditionExpression
    {
        /// <summary>
        /// Initializes a new instance of the ActionConditionExpression class.
        /// </summary>
        public ActionConditionExpression()
        {
            // C# is the default, matching DefaultValue, so the XML attribute is omitted when
            // unchanged.
            this.Language = ActionConditionLanguage.CSharp;
        }

        /// <summary>
        /// Gets or sets the condition expression.
        /// </summary>
        [XmlElement]
        public string Expression { get; set; }

        /// <summary>
        /// Gets or sets the condition language.
        /// </summary>
        [XmlAttribute, DefaultValue(ActionConditionLanguage.CSharp)]
        public ActionConditionLanguage Language { get; set; }

        /// <summary>
        /// Gets or sets the VariableDictionary to use for processing a C# expression.
        /// </summary>
        [XmlIgnore]
        internal VariableDictionary VariableDictionary { get; set; }
    }
}
