using Seagull.Integrations.Properties;
using Seagull.Services.PrintScheduler;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// BarTender batch script action
    /// </summary>
    [Serializable]
    [XmlRoot("BarTenderBatchAction")]
    public class BarTenderBatchAction : PrintActionBase
    {
        #region Backing Fields

        /// <summary>
        /// With no resolver, LoadXml does not fetch external entities or DTDs that the batch XML
        /// refers to.
        /// </summary>
        XmlDocument _doc = new XmlDocument { XmlResolver = null };

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiates a new <see cref="BarTenderBatchAction"/> instance.
        /// </summary>
        public BarTenderBatchAction()
        {
            this.InitializeProperties_BarTenderBatchAction();
        }

        #endregion

        #region Initialization Methods

        /// <summary>
        /// Sets the runtime defaults and is called from the constructor. BatchScriptTimeout starts
        /// at -1, meaning the wait is unbounded.
        /// </summary>
        public void InitializeProperties_BarTenderBatchAction()
        {
            this.Asynchronous = false;
            this.PrintServer = string.Empty;
            this.CloseDocumentsAfterCompletion = true;
            this.PollingSleepTime = 1000;
            this.BatchXml = new DataTarget();
            this.BatchScriptTimeout = -1;
            this.Name = Seagull.Integrations.Properties.Resources.DefaultValue_PrintBatchAction_Name;
            this.TypeName = MakeActionTypeName(this.Name);
            this.IsInteractive = false;
            this.ResendFailedJobs = true;
            this.MaximumRetriesOnEngineFailure = 1;
            this.PrintResponseVariable = "Response";
        }

        #endregion

        #region Properties

        /// <summary>
        /// The data target containing the IPCG batch xml.
        /// </summary>
        /// <value>
        /// The <see cref="DataTarget"/> specifying the IPCG batch xml.
        /// </value>
        [XmlElement]
        public DataTarget BatchXml { get; set; }

        /// <summary>
        /// Gets or sets the print server's host name or IP address.
        /// </summary>
        /// <value>
        /// Print server's host name or IP address.
        /// </value>
        [XmlAttribute]
        [DefaultValue("")]
        public string PrintServer { get; set; }

        /// <summary>
        /// If set, specifies whether this action will run asynchronously
        /// without waiting for the batch to complete or parsing the response.
        /// </summary>
        /// <value>True if the action will run asynchronously; otherwose, false.</value>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Asynchronous { get; set; }


        /// <summary>
        /// If set, this will specify a variable to recieve the print response.
        /// </summary>
        /// <value>The name of the variable to receive the print response.</value>
        [XmlAttribute]
        [DefaultValue("Response")]
        public string PrintResponseVariable { get; set; }

        /// <summary>
        /// If set, specifies the time in milliseconds that BarTender will wait for the batch to complete
        /// </summary>
        /// <remarks>
        /// The default value is -1, which specifies that BarTender will wait indefinitely.
        /// </remarks>
        [XmlAttribute]
        [DefaultValue(0)]
        public int BatchScriptTimeout { get; set; }


        /// <summary>
        /// Gets or sets whether to close the printer documents after completion of Job
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool CloseDocumentsAfterCompletion { get; set; }


        /// <summary>
        /// Gets or sets the PollingSleepTime value.
        /// </summary>
        /// <value>
        /// The PollingSleepTime value.
        /// </value>
        [XmlAttribute]
        [DefaultValue(1000)]
        public int PollingSleepTime { get; set; }

        /// <summary>
        /// Specifies if this is an interactive task and dialogs need to be handled interactively.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool IsInteractive { get; set; }

        [XmlAttribute]
        [DefaultValue(1)]
        public int MaximumRetriesOnEngineFailure { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool ResendFailedJobs { get; set; }

        #endregion

        #region Action Execution Methods

        /// <summary>
        /// Called when the action is executed.
        /// </summary>
        /// <param name="actionContext">The <see cref="ActionContext"/> in which the action is being executed.</param>
        /// <param name="actionProperties">The <see cref="IntegrationAction"/> instance being executed.</param>
        /// <returns>The result of execution.</returns>
        /// <exception cref="ArgumentNullException">
        /// actionContext and/or actionProperties is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// actionProperties specifies a null action properties object.
        /// </exception>
        /// <exception cref="ActionException">An execution error has occurred.</exception>
        /// <exception cref="OperationCanceledException">Action execution has been canceled.</exception>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            ThrowIfCanceled();

            // The as cast yields null for any other action type, and that case is rejected as an
            // argument error.
            BarTenderBatchAction properties = actionProperties as BarTenderBatchAction;

            if (properties == null)
            {
                throw new ArgumentNullException("The BtBatchAction can not be null");
            }

            string xmlString = properties.BatchXml.ToStringValue(actionContext.Variables, this.CancelToken);
            // This parses the filled-in template before anything is sent, so XML that is not well
            // formed throws an XmlException here and no job reaches the print server.
            properties._doc.LoadXml(xmlString);

            // A blank server falls back to the local machine name. Variable substitution runs
            // afterwards, so a configured value can still contain variable references that resolve
            // at run time.
            string printServer = GetPrintServerAddress(properties.PrintServer);
            printServer = actionContext.Variables.Substitute(printServer);
            var printerAddressParser = new SimpleAddressParser(printServer);

            IActionResponse printasDataResponse = actionContext.Response;

            var task = new BtXmlAction
                {
                    CloseDocumentsAfterCompletion = properties.CloseDocumentsAfterCompletion,
                    XmlString = xmlString,
                    PollingSleepTime = TimeSpan.FromMilliseconds(properties.PollingSleepTime),
                    ID = this.GUID, Name = this.Name, ServerName = printerAddressParser.ServerName,
                    IsInteractiveTask = properties.IsInteractive,
                    InteractiveUserName = GetInteractiveUser(),
                    UseImpersonation = true, 
                    MaximumRetriesOnEngineFailure = this.ResendFailedJobs ? this.MaximumRetriesOnEngineFailure : 0
                };

            // A port of zero means the address had no port, so the task keeps its own default.
            if (printerAddressParser.ServerPort != 0)
            {
                task.PortNumber = printerAddressParser.ServerPort;
            }

            if (!string.IsNullOrWhiteSpace(printerAddressParser.InstanceName))
            {
                task.InstanceName = printerAddressParser.InstanceName;
            }

            task.Run(this.CancelToken);

            // Submitted is recorded before any waiting. In asynchronous mode it stays the final
            // status, because nothing below replaces it.
            PrintActionUtility.SetResultStatus(actionContext, PrintActionResult.Submitted);

            // Response outputs are reset before waiting, so values from an earlier run never
            // remain. In asynchronous mode they stay empty.
            actionContext.Variables.PrintJobMessages = new List<PrintMessage>();

            actionContext.Variables["Response"] = string.Empty;

            actionContext.Variables["Response"] = string.Empty;

            printasDataResponse.Result.Properties["Response"] = string.Empty;

            if (!properties.Asynchronous)
            {
                string timeoutMessage;
                // Only a positive timeout bounds the wait. Zero and the default of -1 both wait
                // until the task finishes or the action is canceled. The message shows seconds;
                // for example, 2500 ms is formatted as "2.5".
                if (properties.BatchScriptTimeout > 0)
                {
                    timeoutMessage = string.Format(Resources.Msg_BarTenderBatchAction_TimedOut, ((float)properties.BatchScriptTimeout / 1000d).ToString());
                    // On timeout the status becomes Timeout and the action always throws. The
                    // running task is canceled only when errors are not ignored.
                    if (!task.Wait(properties.BatchScriptTimeout))
                    {
                        PrintActionUtility.SetResultStatus(actionContext, PrintActionResult.Timeout);

                        if (!properties.IgnoreErrors)
                        {
                            task.Cancel();
                        }

                        throw new ActionException(timeoutMessage);
                    }
                }
                else
                {
                    // Task returns ActionStatus but we're just waiting for it to complete
                    task.Wait(this.CancelToken);
                }

                // Cancellation is checked again after the wait, so a cancel request wins even if
                // the task has already completed.
                this.CancelToken.ThrowIfCancellationRequested();

                var result = task.Result;

                // From here on the outputs hold the server's XML response.
                actionContext.Variables["Response"] = result.XmlResponse;

                actionContext.Variables["Response"] = result.XmlResponse;
                printasDataResponse.Result.Properties["Response"] = result.XmlResponse;

                // A blank variable name skips the extra copy; the fixed "Response" outputs are
                // still set.
                if (!string.IsNullOrWhiteSpace(properties.PrintResponseVariable))
                {
                    actionContext.Variables[PrintResponseVariable] = result.XmlResponse;
                    printasDataResponse.Result.Properties[PrintResponseVariable] = result.XmlResponse;
                }

                // The server's final status replaces the Submitted status set earlier.
                PrintActionUtility.SetResultStatus(actionContext, 
                    PrintActionUtility.GetPrintActionResultFromStatus(result.Status));

                // Each message is added to the result before its category is checked. The first
                // message in the "PrintAction" category aborts the action, and the messages after
                // it are neither recorded nor written.
                foreach (var serviceMessage in task.Result.Messages)
                {
                    var message = PrintAction.FromServiceMessage(serviceMessage);
                    PrintActionUtility.AddResultResponseMessage(actionContext, message);
                    ActionMessageLevel messageLevel;
                    // Any severity not listed here is reported at Info level.
                    switch (serviceMessage.Severity)
                    {
                        case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Error:
                            messageLevel = ActionMessageLevel.Error;
                            break;
                        case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Information:
                            messageLevel = ActionMessageLevel.Info;
                            break;
                        case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Warning:
                            messageLevel = ActionMessageLevel.Warning;
                            break;
                        default:
                            messageLevel = ActionMessageLevel.Info;
                            break;
                    }

                    // Messages in the "PrintAction" category are turned into an ActionException
                    // that names the print server, rather than being written as ordinary messages.
                    if (serviceMessage.Category == "PrintAction")
                    {
                        var exceptionMessageBase = string.Format(Resources.Msg_BarTenderBatchAction_PrintScheduler_Exception, printServer);
                        var problemBase = string.Format(Resources.Msg_PrintScheduler_CommunicationExceptionBase, serviceMessage.Text);
                        var exceptionMessage = string.Format("{0} {1}", exceptionMessageBase, problemBase);
                        throw new ActionException(exceptionMessage);
                    }

                    WriteMessage(actionContext, messageLevel, serviceMessage.Text);
                }

                // A canceled job surfaces as OperationCanceledException. Error and Warning were
                // already reported through the messages above.
                switch (task.Result.Status)
                {
                    case ActionStatus.Canceled:
                        throw new OperationCanceledException();
                    case ActionStatus.Error: // Handled by ActionMessages.
                    case ActionStatus.Warning: // Handled by ActionMessages.
                        break;
                    case ActionStatus.Success:
                        WriteMessage(actionContext, ActionMessageLevel.Info, Resources.Msg_BarTenderBatchAction_Succesful, DisplayName);
                        break;
                    case ActionStatus.Timeout:
                        throw new ActionException("");
                    // TimedOut only writes a warning and the action continues. The seconds shown
                    // come from the configured BatchScriptTimeout.
                    case ActionStatus.TimedOut:
                        WriteMessage(actionContext, ActionMessageLevel.Warning, Resources.Msg_BarTenderBatchAction_TimedOut, ((float)properties.BatchScriptTimeout / 1000d).ToString());
                        break;
                    default:
                        break;
                }
            }

            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// Validates the action.
        /// </summary>
        /// <exception cref="InvalidIntegrationActionException">The <see cref="BatchXml"/> is null or invalid.</exception>
        protected override void OnValidate()
        {
            base.OnValidate();

            try
            {
                // A missing BatchXml is reported with a different message from one that is present
                // but fails validation.
                DataTarget.Validate(this.BatchXml);
            }
            catch (ArgumentNullException)
            {
                throw new InvalidIntegrationActionException(
                    Resources.Msg_BarTenderBatchAction_BatchXmlNotDefined, this.DisplayName);
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(
                    Resources.Msg_BarTenderBatchAction_BatchXmlIsInvalid, this.DisplayName, ex.Message);
            }

        }

        #endregion

        #region Getting Output VariableInfo Methods

        /// <summary>
        /// Gets information on all variables output by this integration action.
        /// </summary>
        /// <param name="unconditional">
        /// if set to <c>true</c>, all possible variables output by the action will be returned; otherwise,
        /// only variables output by the current action configuration settings will be returned.
        /// </param>
        /// <returns>A list of information related to the variables output by the integration action.</returns>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            // The base list is always requested in its conditional form, whatever value
            // unconditional has.
            var result = base.GetOutputVariableInfoList(false);

            result.Add(new VariableInfo("PrintJobStatus", typeof(PrintActionResult)));
            
            // In asynchronous mode the response and message variables are never filled, so they
            // are listed only when every possible output is asked for.
            if (!Asynchronous || unconditional)
            {
                result.Add(new VariableInfo("Response", typeof(string)));
                result.Add(new VariableInfo("Response", typeof(string)));
                result.Add(new VariableInfo("PrintJobMessages", typeof(List<PrintMessage>)));
                if (!string.IsNullOrWhiteSpace(this.PrintResponseVariable))
                {
                    result.Add(new VariableInfo(this.PrintResponseVariable, typeof(string)));
                }
            }

            // Outputs are ordered by variable name using string.CompareTo, which is
            // culture-sensitive.
            result.Sort(delegate(VariableInfo info1, VariableInfo info2)
            {
                return info1.VariableName.CompareTo(info2.VariableName);
            });

            return result;
        }

        #endregion

        #region Private Methods

        private string GetPrintServerAddress(string printServer)
        {
            // Both null and empty mean "use this machine".
            if (string.IsNullOrEmpty(printServer))
            {
                return System.Environment.MachineName;
            }

            return printServer;
        }
        #endregion
    }
}
