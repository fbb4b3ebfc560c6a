using System;
using System.ComponentModel;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Properties;
using Seagull.Framework.Serialization;

namespace BarTender.Services.Integrations
{
    /// <summary>
    /// Base of all actions; every shared setting lives here and is stored as the "Action" element.
    /// </summary>
    [XmlRoot("Action")]
    [Serializable]
    public abstract class IntegrationAction
    {
        public IntegrationAction()
        {
            // Subclass constructors run after this and overwrite Name and TypeName with their own
            // defaults.
            InitializeProperties_IntegrationAction();
        }

        public void InitializeProperties_IntegrationAction()
        {
            Name = string.Empty;
            RunType = ActionRunType.Always;
            MessagingEnabled = false;
            Description = string.Empty;
            ShowStackTraceOnError = false;
            ReturnVariablesInResponse = false;
            Timeout = -1;
            // Each new action gets a fresh ID; deserialization then overwrites it with the stored
            // value.
            GUID = Guid.NewGuid();
            MinimumMessageLevel = ActionMessageLevel.Error;
            // Credentials is never null after construction, which ShouldSerializeCredentials
            // relies on.
            Credentials = new ActionCredentials();
            TypeName = string.Empty;
            FailureRetries = 0;
            // Milliseconds, so the default is 10 seconds between retries.
            RetryInterval = 10000;
        }

        #region Public Serialized Properties

        [XmlAttribute]
        [DefaultValue("")]
        public string Name { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string Description { get; set; }

        /// <summary>
        /// Unique identifier used to identify the action on the GridMenuForm
        /// </summary>
        [XmlAttribute("ID")]
        public Guid GUID { get; set; }

        [XmlAttribute]
        [DefaultValue(ActionRunType.Always)]
        public ActionRunType RunType {get;set;}

        /// <summary>
        /// Has no DefaultValue, so it is written to XML even when false.
        /// </summary>
        [XmlAttribute]
        public bool IgnoreErrors { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool ReturnVariablesInResponse { get; set; }

        /// <summary>
        /// The optional condition that indicates that an action should be run.
        /// </summary>
        [XmlElement]
        public ActionConditionExpression ConditionExpression { get; set; }

        /// <summary>
        /// Can be used to pass user name and password credentials into Suites.
        /// </summary>
        [XmlElement]
        public ActionCredentials Credentials { get; set; }

        /// <summary>
        /// The second way to set variables in message queue integrations
        /// </summary>
        public object Variables { get { return _variables; } }

        /// <summary>
        /// Public only for XmlSerializer, which needs a settable property; Variables exposes the
        /// same dictionary read-only.
        /// </summary>
        [XmlElement("Variables")]
        public VariableDictionary Private_VariableDictionary { get { return _variables; } set { _variables = value; } }

        /// <summary>
        /// Created on the field so a null dictionary is avoided even before a constructor body
        /// runs.
        /// </summary>
        private VariableDictionary _variables = new VariableDictionary();

        /// <summary>
        /// Can be used to provide some additional diagnostic information when an error occurs.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool ShowStackTraceOnError { get; set; }

        /// <summary>
        /// Allows this action to send messages that will appear on the message console
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool MessagingEnabled {get;set;}

        /// <summary>
        /// Identifies the minimum level of message that will be sent from this action when actions inside 
        /// this action, such as the ShellCommandAction, want to wend messages.  For example, lets say you have
        /// deployment that is careful to send custom messages for all action responses and then there is one
        /// ShellCommandAction that when it executes the shell command dumps a ton of messages.  These messages
        /// will end up on your message queue and can cause the MessageConsole to flicker a bunch.  Set this value
        /// to Error and these messages will be ignored.  Set it to Trace and all these messages will be sent.
        /// </summary>
        [XmlAttribute,DefaultValue(ActionMessageLevel.Error)]
        public ActionMessageLevel MinimumMessageLevel { get; set; }

        /// <summary>
        /// A millisecond value where -1 indicates that the action should use the default timeout and anything
        /// else sets the specific timeout.  This specific timeout value is not used by many actions.
        /// </summary>
        [XmlAttribute, DefaultValue(-1)]
        public int Timeout { get; set; }

        /// <summary>
        /// This is a way to specify that an action should be tried multiple times if it encounters an error.
        /// After a specific amount of retries, the action falls back to the ignore errors (or whatever make
        /// was specified.
        /// </summary>
        [XmlAttribute, DefaultValue(0)]
        public int FailureRetries { get; set; }

        /// <summary>
        /// Milliseconds to wait between retries.
        /// </summary>
        [XmlAttribute, DefaultValue(10000)]
        public int RetryInterval { get; set; }

        #endregion
        #region Public Serialized Methods

        /// <summary>
        /// Leaves out an empty Variables element.
        /// </summary>
        public bool ShouldSerializePrivate_VariableDictionary()
        {
            return Private_VariableDictionary.Count > 0;
        }

        /// <summary>
        /// Credentials are written only when IsValid holds.
        /// </summary>
        public bool ShouldSerializeCredentials()
        {
            return Credentials.IsValid();
        }

        #endregion

        #region Public Non-serialized Properties

        /// <summary>
        /// Rebuilt by each subclass constructor, so it is never stored.
        /// </summary>
        [XmlIgnore]
        public string TypeName { get; set; }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Rejects null or empty input before parsing; anything else is handled by Serializer.
        /// </summary>
        public static T FromXML<T>(string xml) where T : new()
        {
            if (string.IsNullOrEmpty(xml))
                throw new ArgumentException("The xml string must not be empty or null.");

            return Serializer.FromString<T>(xml);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Serializes the runtime type, so subclass properties are included.
        /// </summary>
        public virtual string ToXML()
        {
            return Serializer.ToString(this);
        }

        /// <summary>
        /// Calculates the maximum number of times that a single action might be tried
        /// during a deployment.
        /// </summary>
        /// <returns>This method returns 1 for Integration and ActionGroup objects.  If
        /// the action retry value is set it will return that and 1 otherwise.</returns>
        public int GetMaxRunCountUntilSuccess()
        {
            // An integration just runs once.
            if (this is Integration)
                return 1;

            // An action group shouldn't retry all of it's actions - do them.
            if (this is ActionGroup)
                return 1;

            // This returns the retry value if there is one.
            if(FailureRetries != 0)
                return FailureRetries;

            // Default is a single run.
            return 1;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Resources template with the name filled in through string.Format.
        /// </summary>
        internal string MakeIntegrationTypeName(string name)
        {
            return string.Format(Resources.Integration_TypeName_Template, name);
        }

        internal string MakeActionTypeName(string name)
        {
            return string.Format(Resources.Action_TypeName_Template, name);
        }

        #endregion

    }
}
