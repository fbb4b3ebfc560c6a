using System;
using System.ComponentModel;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// The ShellCommandCommand uses the Windows command prompt to run the command.  One advantage to using this
    /// approach is that commands that contain embedded special characters (like redirection) will work.
    /// </summary>
    [XmlRoot("ShellCommandAction")]
    [Serializable]
    public class ShellCommandAction : IntegrationAction
    {
        /// <summary>
        /// Defaults are set in InitializeProperties_ShellCommandAction, after the base action
        /// defaults.
        /// </summary>
        public ShellCommandAction()
        {
            InitializeProperties_ShellCommandAction();
        }

        public void InitializeProperties_ShellCommandAction()
        {
            Command = new DataTarget();
            Asynchronous = false;
            IgnoreCommandFailure = false;
            LogCommandOutput = true;
            // 5 * 60 * 1000 = 300000 ms, which matches the DefaultValue attribute, so the default
            // is left out of XML.
            ExecuteTimeout = 5 /*minutes*/ * 60 /*seconds per minute*/ * 1000 /*milliscecond per second*/;
            Name = Resources.DefaultValue_ShellCommandAction_Name;
            TypeName = MakeActionTypeName(Name);
            // Uses the shared variable name constants so the defaults equal the DefaultValue
            // attributes.
            CommandOutputVariable = VariableNames.ShellCommandOutput;
            CommandErrorVariable = VariableNames.ShellCommandErrors;
        }

        /// <summary>
        /// The name of the command or program to execute
        /// </summary>
        [XmlElement]
        public DataTarget Command { get; set; }

        /// <summary>
        /// This property specifies whether the command should complete execution before the action
        /// is considerd complete.  When this value is set to true the command still executes, but
        /// the deployment will consider the action complete when it issues the command and not
        /// wait for the shell command to return.
        /// </summary>
        [XmlAttribute, DefaultValue(false)]
        public bool Asynchronous { get; set; }

        /// <summary>
        /// Specifies whether the integration should return an error if the application returns an error
        /// as defined by the return value from the main thread function.  Some applications set this return
        /// value to a non-zero just for grins - Java is an example.  If gets tripped up when the word 'warning'
        /// is in a standard output as well - even is the return value is set zero.
        /// </summary>
        [XmlAttribute, DefaultValue(false)]
        public bool IgnoreCommandFailure { get; set; }

        /// <summary>
        /// Set this to true or false to log the output of the command written to standard output in the log file
        /// for this integration.
        /// </summary>
        [XmlAttribute, DefaultValue(true)]
        public bool LogCommandOutput { get; set; }

        /// <summary>
        /// Set this value to a  millisecond time if the Command should timeout.  Command timeouts are rare and occur when
        /// a program fails to end or loops indefinitely.  When this happens the system can unlock the entire system if you
        /// specify a timeout.  Lots of programs can never time out because they are responding to events or otherwise need
        /// to stay alive.  So think carefully about whether to enable this settings.  Set it to -1 to disable it.
        /// </summary>
        [XmlAttribute, DefaultValue(5/*minutes*/ * 60/*seconds per minute*/ * 1000/*milliscecond per second*/)]
        public int ExecuteTimeout { get; set; }

        /// <summary>
        /// The deployment variable that stores all the standard output from the end of the command to the end.
        /// This will not include any standard output from the command.
        /// </summary>
        [XmlAttribute, DefaultValue(VariableNames.ShellCommandOutput)]
        public string CommandOutputVariable { get; set; }

        /// <summary>
        /// The deployment variable that stores all the error output from the command.
        /// </summary>
        [XmlAttribute, DefaultValue(VariableNames.ShellCommandErrors)]
        public string CommandErrorVariable { get; set; }
    }
}
