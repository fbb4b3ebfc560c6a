using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations
{
    /// <summary>
    /// Condition checked before an action runs; Expression is null until set.
    /// </summary>
    [Serializable]
    public class ActionConditionExpression
    {
        public ActionConditionExpression()
        {
            // CSharp is the default and matches DefaultValue, so it is omitted from XML.
            Language = ActionConditionLanguage.CSharp;
        }

        /// <summary>
        /// The condition that determines whether or not to run an ation.
        /// </summary>
        [XmlElement]
        public string Expression { get; set; }


        /// <summary>
        /// The language used to write the condition.
        /// </summary>
        [XmlAttribute, DefaultValue(ActionConditionLanguage.CSharp)]
        public ActionConditionLanguage Language { get; set; }

        /// <summary>
        /// The VariableDict that is supported.
        /// </summary>
        [XmlIgnore]
        internal VariableDictionary VariableDictionary {get;set;}
    }
}
