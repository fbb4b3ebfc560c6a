/*
 * Holds the state of one integration action. That state is a dynamic variable dictionary, which
 * Serializer writes to and reads from XML. Alongside it sit a response object and connection
 * streams, both marked XmlIgnore so they stay out of the XML. Contexts are combined by merging
 * their variable dictionaries. Clone and FromActionState build new contexts from existing state.
 */
using System;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;
using System.Runtime.Serialization;

namespace Seagull.Integrations
{
    [Serializable]
    [DataContract]
    public class ActionContext
    {
        private VariableDictionary _actionVariables = new VariableDictionary();

        public ActionContext()
        {
            Response = new ActionResponse();
            Connections = new ConnectionStreamDictionary();
        }

        [XmlElement]
        public dynamic Variables
        {
            // Returned as dynamic, so Value and other callers reach entries such as Value as
            // members, bound at runtime against the dictionary.
            get { return _actionVariables; }
        }
        
        [XmlIgnore ]
        public IActionResponse Response { get; internal set; }
		
        [XmlIgnore]
        public string Value
        {
            get { return Variables.Value.ToString(); }
            set { Variables.Value = value; }
        }

        [XmlIgnore]
        public ConnectionStreamDictionary Connections
        {
            get;
            set;
        }

        
        
        #region Methods

        public ActionContext Clone()
        {
            // The clone gets its own variable dictionary filled by MergeFrom and a fresh
            // ActionResponse. It shares this context's Connections object, so stream changes made
            // through either context are seen by both.
            ActionContext newContext = new ActionContext();
            newContext.MergeFrom(this);
            newContext.Connections = this.Connections;

            return newContext;
        }

        public void MergeFrom(ActionContext actionContext)
        {
            Variables.MergeFrom(actionContext.Variables);
        }

        public void MergeFrom(ActionContext actionContext, ActionContext compareWithContext)
        {
            Variables.MergeFrom(actionContext.Variables, compareWithContext.Variables);
        }
        
        public string ToXml()
        {
            return Serializer.ToString(this);
        }

        public static ActionContext FromXML(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }

            return Serializer.FromString<ActionContext>(xml);
        }

        public static ActionContext FromActionState(IntegrationActionState actionState)
        {
            // Uses the State dictionary itself as the variables instead of merging into a new one;
            // Response and Connections keep their constructor defaults.
            return new ActionContext()
            {
                _actionVariables = actionState.State
            };
        }

        #endregion
    }
}
