namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    ///     Allows the user to print using a command line.
    /// </summary>
    [Serializable]
    [XmlRoot("BarTenderCommandLineAction")]
    public class BarTenderCommandLineAction : PrintActionBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="BarTenderCommandLineAction" /> class.
        /// </summary>
        public BarTenderCommandLineAction()
        {
            this.InitializeProperties_BarTenderCommandLineAction();
        }

        /// <summary>
        ///     Initializes the instance properties.
        /// </summary>
        public void InitializeProperties_BarTenderCommandLineAction()
        {
            this.CommandLine = new DataTarget();
            this.PrintServer = string.Empty;
            this.Asynchronous = false;
            this.Name = Properties.Resources.DefaultValue_CommandLinePrintAction_Name;
            this.TypeName = this.MakeActionTypeName(this.Name);
            this.DatabaseFile = new FileTarget();
            this.CommandResponseVariable = "Response";
            this.IsInteractive = false;
            this.MaximumRetriesOnEngineFailure = 1;
            this.ResendFailedJobs = true;
        }

        /// <summary>
        ///     Indicates the command line for the print job.
        /// </summary>
        [XmlElement]
        public DataTarget CommandLine { get; set; }

        /// <summary>
        ///     Indicates the print server.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string PrintServer { get; set; }

        /// <summary>
        ///     Indicates whether or not printing should be asynchronous.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Asynchronous { get; set; }

        /// <summary>
        ///     File target you can specify.
        /// </summary>
        [XmlElement]
        public FileTarget DatabaseFile { get; set; }

        /// <summary>
        ///     The response variable to use if any.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("Response")]
        public string CommandResponseVariable { get; set; }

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
        /// Indicates whether print jobs which failed in this print action should be resent.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool ResendFailedJobs { get; set; }
    }
}
