namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    ///     Allows the user to run an integration command script.
    /// </summary>
    [Serializable]
    [XmlRoot("IntegrationCommandScriptAction")]
    public class IntegrationCommandScriptAction : IntegrationAction
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="IntegrationCommandScriptAction" /> class.
        /// </summary>
        public IntegrationCommandScriptAction()
        {
            // The defaults are set before deserialization, so attributes left out of the XML keep
            // the values below.
            this.InitializeProperties_IntegrationCommandScriptAction();
        }

        /// <summary>
        ///     Initializes the instance properties.
        /// </summary>
        public void InitializeProperties_IntegrationCommandScriptAction()
        {
            this.Script = new DataTarget();
            this.Name = Properties.Resources.DefaultValue_IntegrationScriptAction_Name;
            // TypeName is derived from the Name set just above, so the order of these two lines
            // matters.
            this.TypeName = this.MakeActionTypeName(this.Name);
            this.IsInteractive = false;
            // A default of 1 means one retry after an engine failure. It matches the DefaultValue
            // attribute, so it is not written when unchanged.
            this.MaximumRetriesOnEngineFailure = 1;
            this.ResendFailedJobs = true;
        }

        /// <summary>
        ///     Print script.
        /// </summary>
        [XmlElement]
        public DataTarget Script { get; set; }

        /// <summary>
        /// The user credentials to run the script job.
        /// </summary>
        [XmlElement]
        public ActionCredentials BTCommandLineCredentials { get; set; }

        /// <summary>
        ///     Indicates whether this action should be run by the BarTender UI or not.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsInteractive { get; set; }

        /// <summary>
        /// Indicates the number of times to retry the print job if there is a print failure for this action.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(1)]
        public int MaximumRetriesOnEngineFailure { get; set; }

        /// <summary>
        /// Indicates whether print jobs which failed in this action should be resent.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool ResendFailedJobs { get; set; }

        /// <summary>
        ///     Determines whether or not the script needs to be serialized.
        /// </summary>
        /// <returns>True indicates the tag needs to be serialized. False indicates otherwise.</returns>
        public bool ShouldSerializeScript()
        {
            // Only a null Script is left out. An empty DataTarget that was never filled in is
            // still written.
            return this.Script != null;
        }
    }
}
