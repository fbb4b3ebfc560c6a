/*
 * Runs a BarTender command line as an integration action and reports the outcome through the
 * action context's variables. OnRun first points an event-data file reference in the command line
 * at a temp file holding the EventData variable, then optionally substitutes variables and
 * validates the result. It then either hands the command line to a print scheduler service without
 * waiting, or converts it to a BtXML script and runs that through a BtXmlAction, waiting for the
 * result. In the waiting case the job status, the command response and the scheduler messages are
 * copied back into the context. GetOutputVariableInfoList declares the variables each mode
 * produces, and the constructor sets the defaults that the DefaultValue attributes on the
 * serialized properties repeat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Seagull.Framework.Extensions;
using Seagull.Integrations.Properties;
using Seagull.Repository.FileTargets;
using Seagull.Repository.FileTargets.Exceptions;
using Seagull.Services.PrintScheduler;
using Seagull.Services.PrintScheduler.Contracts;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// XmlSerializer writes only public members, so the public properties below are persisted and
    /// the three internal properties that follow are not.
    /// </summary>
    [Serializable, XmlRoot("BarTenderCommandLineAction")]
    public class BarTenderCommandLineAction : PrintActionBase
    {
        /// <summary>
        /// The three internal values are never read in this class except to be copied onto the
        /// BtXML transformer in the synchronous path of OnRun.
        /// </summary>
        internal bool CommandLineIsFromIntegrationScript { get; set; }

        internal string IntegrationScriptDataFileContent { get; set; }

        internal string IntegrationScriptDataFileName { get; set; }

        /// <summary>
        /// The settings come from actionProperties, which must be a BarTenderCommandLineAction or
        /// an InvalidOperationException is thrown, but DatabaseFile, the retry settings and the
        /// integration-script values are read from this instance.
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            ThrowIfCanceled();
            var action = actionProperties as BarTenderCommandLineAction;
            if (action == null)
                throw new InvalidOperationException();

            // A blank CommandLine value comes back as an empty string, and the event-data rewrite
            // runs before substitution.
            string validCommandLine = EnsureEventDataFile((string)action.CommandLine.Value, actionContext);

            // substitute variables after the event data file stuff so the
            // the event data substitution can be controlled by the task (if desired).
            if (action.CommandLine.SubstituteVariables)
                validCommandLine = actionContext.Variables.SubstituteTwice(validCommandLine);

            // Validation throws InvalidIntegrationActionException on failure, so nothing below
            // runs for a rejected command line.
            ValidateCommandLine(validCommandLine);

            // An empty command line skips both submission paths and goes straight to base.OnRun.
            if (!String.IsNullOrEmpty(validCommandLine))
            {
                // An empty PrintServer falls back to the local machine name. Variables are
                // substituted once before the parser splits the address into server name, port and
                // instance name.
                string printServerAddress = GetPrintServerAddress(action.PrintServer);
                printServerAddress = actionContext.Variables.Substitute(printServerAddress);
                var serverParser = new SimpleAddressParser(printServerAddress);
                actionContext.Variables["CommandLine"] = validCommandLine;

                // The asynchronous path only submits the command line and sets the status to
                // Submitted. It does not wait for printing, so it fills in no response variable
                // and no PrintJobMessages.
                if (action.Asynchronous)
                {
                    using (var client = PrintSchedulerServiceClient.CreateClient(serverParser.ServerName, serverParser.ServerPort, serverParser.InstanceName, TokenImpersonationLevel.Identification))
                    {
                        try
                        {
                            CommandLineTaskResponse response = client.ProcessCommandLine(new CommandLineTaskRequest() { CommandLine = validCommandLine });
                            // A non-blank ExceptionMessage in the reply is turned into an
                            // exception here so that the catch below reports it like a
                            // communication failure.
                            if (!String.IsNullOrWhiteSpace(response.ExceptionMessage))
                                throw new Exception(response.ExceptionMessage);

                            WriteMessage(actionContext, ActionMessageLevel.Info, Resources.Msg_BarTenderCommandLineSubmitted, validCommandLine, printServerAddress);
                            PrintActionUtility.SetResultStatus(actionContext, PrintActionResult.Submitted);
                        }
                        catch (Exception e)
                        {
                            // Every failure in the try block, including the one thrown above, is
                            // rethrown as a single ActionException. Its text joins the formatted
                            // command line and server message with the exception's flattened
                            // message.
                            string exceptionString = String.Format(
                                Resources.Msg_BarTenderCommandLineAction_PrintScheduler_Exception,
                                validCommandLine,
                                printServerAddress);

                            string communicationMessage = String.Format(
                                Resources.Msg_PrintScheduler_CommunicationExceptionBase,
                                e.FlattenMessage());

                            string reportMessage = String.Format(
                                "{0} {1}",
                                exceptionString,
                                communicationMessage);

                            throw new ActionException(reportMessage);
                        }
                    }
                }
                else
                {
                    // The synchronous path converts the command line into a BtXML script. The
                    // database file's file system has variables substituted before the transformer
                    // uses it.
                    var converter = new BtCommandLineToBtXmlTransformer
                        {
                            FileSystem = (FileSystem) (DatabaseFile.FileSystem.Substitute(actionContext.Variables)),
                            ReturnPrintData = action.ReturnPrintData,
                            ReturnLabelData = action.ReturnLabelData,
                            ReturnPrintSummary = action.ReturnPrintSummary,
                            ReturnChecksum = action.ReturnChecksum,
                            CommandLineIsFromIntegrationScript = CommandLineIsFromIntegrationScript,
                            IntegrationScriptDataFileContent = IntegrationScriptDataFileContent,
                            IntegrationScriptDataFileName = IntegrationScriptDataFileName,
                        };

                    string xml = converter.Transform(validCommandLine);
                    actionContext.Variables["CommandLineBTXMLScript"] = xml;

                    // The BtXML action takes this action's GUID and Name as its ID and Name and
                    // always runs with impersonation.
                    var action2 = new BtXmlAction
                    {
                        XmlString = xml,
                        ServerName = serverParser.ServerName,
                        ID = GUID,
                        Name = Name,
                        IsInteractiveTask = action.IsInteractive,
                        InteractiveUserName = GetInteractiveUser(),
                        UseImpersonation = true
                    };

                    // The port and instance are set only when the address supplied them, so
                    // otherwise the BtXmlAction keeps its own values.
                    if (serverParser.ServerPort > 0)
                        action2.PortNumber = serverParser.ServerPort;

                    if (!String.IsNullOrWhiteSpace(serverParser.InstanceName))
                        action2.InstanceName = serverParser.InstanceName;

                    // With ResendFailedJobs false, no retries happen whatever
                    // MaximumRetriesOnEngineFailure holds. With the defaults this gives 1 retry.
                    action2.MaximumRetriesOnEngineFailure = this.ResendFailedJobs ? this.MaximumRetriesOnEngineFailure : 0;

                    WriteMessage(actionContext, ActionMessageLevel.Info, String.Format("bartend.exe {0}", validCommandLine));

                    action2.Run(CancelToken);

                    ActionContext actionContext2 = actionContext;

                    // ThrowIfCanceled after the wait stops a canceled run before any result is
                    // read or written into the context.
                    action2.Wait(CancelToken);
                    ThrowIfCanceled();

                    var barTenderResults = action2.Result;

                    PrintActionUtility.SetResultStatus(actionContext2, PrintActionUtility.GetPrintActionResultFromStatus(barTenderResults.Status));
                    AddResultCommandResponse(actionContext2, barTenderResults.XmlResponse, action.CommandResponseVariable);

                    // PrintJobMessages is replaced with a new empty list on every synchronous run
                    // before the scheduler messages are handled.
                    actionContext.Variables["PrintJobMessages"] = new List<PrintMessage>();

                    foreach (var printSchedulerMessage in barTenderResults.Messages)
                    {
                        PrintMessage printJobMessage = PrintAction.FromServiceMessage(printSchedulerMessage);
                        PrintActionUtility.AddResultResponseMessage(actionContext2, printJobMessage);

                        var level = ActionMessageLevel.Info;
                        // Error and Warning keep their level. Info and any other severity are
                        // logged as Info.
                        switch (printSchedulerMessage.Severity)
                        {
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Error:
                                level = ActionMessageLevel.Error;
                                break;
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Warning:
                                level = ActionMessageLevel.Warning;
                                break;
                            case Seagull.Services.PrintScheduler.ActionMessage.MessageSeverity.Info:
                            default:
                                level = ActionMessageLevel.Info;
                                break;
                        }
                        // The first message in the "PrintAction" category fails the action with an
                        // ActionException. Messages before it have already been recorded and
                        // logged, and those after it are not handled.
                        if (printSchedulerMessage.Category == "PrintAction")
                        {
                            string exceptionString = String.Format(
                                Resources.Msg_BarTenderCommandLineAction_PrintScheduler_Exception,
                                validCommandLine,
                                printServerAddress);

                            string communicationMessage = String.Format(
                                Resources.Msg_PrintScheduler_CommunicationExceptionBase,
                                printSchedulerMessage.Text);

                            string reportMessage = String.Format(
                                "{0} {1}",
                                exceptionString,
                                communicationMessage);

                            throw new ActionException(reportMessage);
                        }

                        WriteMessage(actionContext, level, printSchedulerMessage.Text);
                    }
                }
            }

            // base.OnRun is reached on every path that does not throw, including an empty command
            // line.
            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// PrintJobStatus is always listed. The response variable and PrintJobMessages are listed
        /// only when the action is synchronous or the caller asks unconditionally, because only the
        /// synchronous path sets them.
        /// </summary>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            List<VariableInfo> list = base.GetOutputVariableInfoList(false);

            list.Add(new VariableInfo("PrintJobStatus", typeof(PrintActionResult)));

            if (Asynchronous == false || unconditional)
            {
                if (!String.IsNullOrWhiteSpace(CommandResponseVariable))
                    list.Add(new VariableInfo(CommandResponseVariable, typeof(String)));

                list.Add(new VariableInfo("PrintJobMessages", typeof(List<PrintMessage>)));
            }

            // The list is ordered by variable name using culture-sensitive string comparison.
            list.Sort(delegate (VariableInfo info1, VariableInfo info2) { return info1.VariableName.CompareTo(info2.VariableName); });

            return list;
        }

        /// <summary>
        /// base.OnValidate runs first. An ArgumentNullException from the transformer's check means
        /// "not defined". Any other exception also means "not defined" when this instance's
        /// CommandLine is blank, and otherwise reports "invalid" together with the exception's
        /// message.
        /// </summary>
        private void ValidateCommandLine(string commandLine)
        {
            base.OnValidate();

            try
            {
                BtCommandLineToBtXmlTransformer.IsValid(commandLine);
            }
            catch (ArgumentNullException)
            {
                throw new InvalidIntegrationActionException(
                    Resources.Msg_BarTenderCommandLineAction_CommandLineNotDefined,
                    DisplayName);
            }
            catch (Exception e)
            {
                if (string.IsNullOrWhiteSpace( this.CommandLine ))
                    throw new InvalidIntegrationActionException(
                        Resources.Msg_BarTenderCommandLineAction_CommandLineNotDefined,
                        DisplayName);


                throw new InvalidIntegrationActionException(
                    Resources.Msg_BarTenderCommandLineAction_CommandLineIsInvalid,
                    DisplayName,
                    e.Message);
            }
        }

        /// <summary>
        /// Only a /d or /idoc argument whose quoted value is exactly the FilePath tag triggers the
        /// rewrite, and the tag string is placed into the pattern unescaped. The temp file is
        /// written only when EventData has content and FilePath is empty. If saving fails, the
        /// command line comes back unchanged.
        /// </summary>
        private string EnsureEventDataFile(string commandLine, ActionContext actionContext)
        {
            if (String.IsNullOrWhiteSpace(commandLine))
                return String.Empty;

            string tag = VariableNames.GetVariableWithTags("FilePath");

            // Look for /d="[@|%FilePath[.tags]%]"
            var ddRegEx = new Regex(String.Format(@"/[D|d]\s*=\s*""{0}""", tag));

            // Look for /idoc="[@|%FilePath[.tags]%]"
            var idocRegEx = new Regex(String.Format(@"/(?i)idoc(?-i)\s*=\s*""{0}""", tag));

            if (ddRegEx.IsMatch(commandLine) || idocRegEx.IsMatch(commandLine))
            {
                // If event data is present and no file path was given, push it to a temp file and replace
                // the tag in the command line with that file path
                if (!String.IsNullOrEmpty(actionContext.Variables["EventData"]) && String.IsNullOrEmpty(actionContext.Variables["FilePath"]))
                {
                    string tempFile = SaveDataToTempFile(actionContext.Variables["EventData"]);
                    if (!String.IsNullOrEmpty(tempFile))
                    {
                        // Every occurrence of the tag text is replaced with the temp path. For
                        // example, /F="a.btw" /D="<tag>" /P becomes /F="a.btw" /D="<temp path>" /P
                        // /DD.
                        commandLine = commandLine.Replace(tag, tempFile);
                        // The search for "/DD" is case-sensitive, so a lowercase "/dd" already in
                        // the command line still gets " /DD" appended.
                        if (commandLine.IndexOf("/DD") < 0)
                            commandLine += " /DD"; // Ensure that the temp file is deleted after BarTender prints it
                    }
                }
            }

            return commandLine;
        }

        /// <summary>
        /// The data is written as UTF-16 into the file that Path.GetTempFileName creates. Any
        /// exception, from creating or from writing, yields an empty string instead of propagating.
        /// </summary>
        private string SaveDataToTempFile(string data)
        {
            try
            {
                string tempFile = Path.GetTempFileName();
                using (var fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                {
                    TextWriter writer = new StreamWriter(fs, Encoding.Unicode);
                    writer.Write(data);
                    writer.Close();
                }

                return tempFile;
            }
            catch
            {
                return String.Empty;
            }
        }

        private string GetPrintServerAddress(string printServer)
        {
            if (String.IsNullOrEmpty(printServer))
                return System.Environment.MachineName;

            return printServer;
        }

        /// <summary>
        /// When the variable name is blank, the response is stored nowhere. Otherwise it goes into
        /// both the context variables and the result properties under that same name.
        /// </summary>
        static private void AddResultCommandResponse(ActionContext result, string commandResponse, string responseVariableName)
        {
            if (string.IsNullOrWhiteSpace(responseVariableName) == false)
            {
                result.Variables[responseVariableName] = commandResponse;
                result.Response.Result.Properties[responseVariableName] = commandResponse;
            }
        }

        public BarTenderCommandLineAction() 
        { 
            InitializeProperties_BarTenderCommandLineAction();
        }

        /// <summary>
        /// This method is public, so it can reset an existing instance. TypeName is derived from
        /// the default Name set just before it, so the two must stay in this order.
        /// </summary>
        public void InitializeProperties_BarTenderCommandLineAction()
        {
            CommandLine = new DataTarget();
            PrintServer = String.Empty;
            Asynchronous = false;
            Name = Seagull.Integrations.Properties.Resources.DefaultValue_CommandLinePrintAction_Name;
            TypeName = MakeActionTypeName(Name);
            DatabaseFile = new FileTarget();
            CommandResponseVariable = "Response";
            IsInteractive = false;
            MaximumRetriesOnEngineFailure = 1;
            ResendFailedJobs = true;
        }

        /// <summary>
        /// OnRun reads this target's Value as the command line and its SubstituteVariables flag to
        /// decide whether variables are substituted twice.
        /// </summary>
        [XmlElement]
        public DataTarget CommandLine { get; set; }

        /// <summary>
        /// The address may contain variables and is split into server name, port and instance name.
        /// Empty means the local machine.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        [XmlAttribute]
        public string PrintServer { get; set; }

        [XmlAttribute, System.ComponentModel.DefaultValue(false)]
        public bool Asynchronous { get; set; }

        /// <summary>
        /// Used only in the synchronous path, where its file system, after substitution, is handed
        /// to the BtXML transformer.
        /// </summary>
        [XmlElement]
        public FileTarget DatabaseFile { get; set; }

        /// <summary>
        /// Names the variable that receives the BtXML response. It is set only in the synchronous
        /// path, and a blank name stores the response nowhere.
        /// </summary>
        [XmlAttribute, System.ComponentModel.DefaultValue("Response")]
        public string CommandResponseVariable { get; set; }

        /// <summary>
        /// Passed to the BtXmlAction as IsInteractiveTask, together with the name from
        /// GetInteractiveUser.
        /// </summary>
        [XmlAttribute, System.ComponentModel.DefaultValue(false)]
        public bool IsInteractive { get; set; }

        /// <summary>
        /// Takes effect only while ResendFailedJobs is true. Otherwise the BtXmlAction gets 0
        /// retries.
        /// </summary>
        [XmlAttribute, System.ComponentModel.DefaultValue(1)]
        public int MaximumRetriesOnEngineFailure { get; set; }
        
        [XmlAttribute, System.ComponentModel.DefaultValue(true)]
        public bool ResendFailedJobs { get; set; }
    }
}
