/*
 * Runs each non-blank line of a command text as its own process, one after another. Each line's
 * standard output and error are appended to context variables and to the response properties.
 * Action credentials are detached for the whole run and reattached afterwards, even on failure.
 * Validation requires a command to be present, and the advertised output variables depend on
 * whether the action runs asynchronously.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull.Scripting;
using System.Collections.Generic;

namespace Seagull.Integrations.Actions
{
    [Serializable]
    [XmlRoot("ShellCommandAction")]
    public class ShellCommandAction : IntegrationAction
    {
        #region Functions
        /// <summary>
        /// These values match the DefaultValue attributes below. XmlSerializer omits such values
        /// when writing, and on reading they come back from this constructor.
        /// </summary>
        public void InitializeProperties_ShellCommandAction()
        {
            Command = new DataTarget();
            Asynchronous = false;
            IgnoreCommandFailure = false;
            LogCommandOutput = true;
            ExecuteTimeout = 300000;
            Name = Properties.Resources.DefaultValue_ShellCommandAction_Name;
            TypeName = MakeActionTypeName(Name);
            CommandOutputVariable = "ShellCommandOutput";
            CommandErrorVariable = "ShellCommandErrors";
        }
        #endregion

        public ShellCommandAction()
        {
            InitializeProperties_ShellCommandAction();
        }

        [XmlElement()]
        public DataTarget Command { get; set; }

        [XmlAttribute()]
        [DefaultValue(false)]
        public bool Asynchronous { get; set; }

        [XmlAttribute()]
        [DefaultValue(false)]
        public bool IgnoreCommandFailure { get; set; }

        [XmlAttribute()]
        [DefaultValue(true)]
        public bool LogCommandOutput { get; set; }

        [XmlAttribute()]
        [DefaultValue(300000)]
        public int ExecuteTimeout { get; set; }

        [XmlAttribute()]
        [DefaultValue("ShellCommandOutput")]
        public string CommandOutputVariable { get; set; }

        [XmlAttribute()]
        [DefaultValue("ShellCommandErrors")]
        public string CommandErrorVariable { get; set; }

        /// <summary>
        /// Base checks run first. An ArgumentNullException from Validate is reported as an empty
        /// command, and any other exception as an invalid command that carries its message.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            try
            {
                DataTarget.Validate(Command);
            }
            catch (ArgumentNullException)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_ShellCommandAction_CommandIsEmpty,
                    DisplayName);
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_ShellCommandAction_CommandIsInvalid,
                    DisplayName, ex.Message);

            }
        }

        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            // The run settings are read from the passed-in properties, which are expected to be a
            // ShellCommandAction, not from this instance.
            ShellCommandAction properties = actionProperties as ShellCommandAction;
            // A null command value becomes an empty string, so no process is started.
            string commands = properties.Command.ToStringValue(actionContext.Variables, CancelToken) ?? string.Empty;
            ActionCredentials cred = GetActionCredentials();
            // Detaching is paired with AttachCredentials in the outer finally, so credentials are
            // restored even when a command throws or the run is cancelled.
            if (cred != null)
                DetachCredentials(true);
            try
            {
                // Splitting on both CR and LF with RemoveEmptyEntries turns "a\r\n\r\nb" into "a"
                // and "b". Whitespace-only lines are skipped below.
                foreach (string comm in commands.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Cancellation is checked before each command, so a cancel stops the commands
                    // that have not started yet.
                    ThrowIfCanceled();
                    if (string.IsNullOrWhiteSpace(comm)) continue;
                    WriteMessage(actionContext, ActionMessageLevel.Info, comm);

                    // Execute command line string
                    CommandLineProcess comProcess = new CommandLineProcess(comm,
                        (properties.LogCommandOutput && !properties.Asynchronous) ?
                            (Action<ActionMessageLevel, string>)((level, msg) => WriteMessage(actionContext, level, msg)) : null);
                    // Output is streamed to the log only when logging is on and the run is
                    // synchronous; otherwise the callback is null. A failed launch aborts every
                    // remaining command.
                    if (comProcess.Launch(properties.Asynchronous, cred) == null)
                        throw new Exception(string.Format(Properties.Resources.Msg_ShellCommandAction_CommandFailed, comm));
                    try
                    {
                        // A false result only logs an error with the failure details, and the loop
                        // goes on to the next command.
                        if (!comProcess.WaitProcess(properties.Asynchronous, properties.IgnoreCommandFailure,
                            properties.ExecuteTimeout, CancelToken))
                            WriteMessage(actionContext, ActionMessageLevel.Error,
                                Properties.Resources.Msg_ShellCommandAction_CommandFailedDetails, comm, comProcess.FailureMessage);
                    }
                    finally
                    {
                        // This runs in a finally, so whatever output was captured is still stored
                        // when waiting throws. A blank variable name falls back to the default
                        // name. Because += appends, the output of all commands accumulates in the
                        // same variable.
                        string errStr = comProcess.StandardError.ToString();
                        if (!string.IsNullOrEmpty(errStr))
                        {
                            string varName = string.IsNullOrWhiteSpace(properties.CommandErrorVariable) ?
                                "ShellCommandErrors" : properties.CommandErrorVariable;
                            actionContext.Response.Result.Properties[varName] += errStr;
                            actionContext.Variables[varName] += errStr;
                        }
                        string outStr = comProcess.StandardOut.ToString();
                        if (!string.IsNullOrEmpty(outStr))
                        {
                            string varName = string.IsNullOrWhiteSpace(properties.CommandOutputVariable) ?
                                "ShellCommandOutput" : properties.CommandOutputVariable;
                            actionContext.Variables[varName] += outStr;
                            actionContext.Response.Result.Properties[varName] += outStr;
                        }
                    }
                }
            }
            finally
            {
                if (cred != null)
                    AttachCredentials(true);
            }
            // The base run is called only after every command has finished or been launched.
            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// The two string variables are listed only for synchronous actions or when the caller asks
        /// unconditionally. Blank names are left out. The list is then sorted by variable name.
        /// </summary>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            List<VariableInfo> outputInfoList = base.GetOutputVariableInfoList(false);
            if (!Asynchronous || unconditional)
            {
                if (!string.IsNullOrWhiteSpace(CommandOutputVariable))
                    outputInfoList.Add(new VariableInfo(CommandOutputVariable, typeof(string)));
                if (!string.IsNullOrWhiteSpace(CommandErrorVariable))
                    outputInfoList.Add(new VariableInfo(CommandErrorVariable, typeof(string)));
            }
            outputInfoList.Sort((VariableInfo info1, VariableInfo info2) => info1.VariableName.CompareTo(info2.VariableName));
            return outputInfoList;
        }
    }
}
