/*
 * Polls a POP3 mailbox on a fixed interval and runs the integration's actions once per matching
 * mail, or once per attachment, then deletes that mail from the server. OnRun loops through
 * ConnectAndRetrieveMessages, which downloads every message into _emailMessages, then
 * ProcessTrigger, which filters by subject, fills context variables, saves the content and fires
 * the actions, then QuitPop3Connection, which commits the deletions before the TCP stream is
 * dropped. While actions run, a background task keeps the POP3 session busy with periodic
 * commands, and ProcessTrigger waits for that task before its own delete command on the same
 * _pop3Client. Failures are mapped to error codes, logged and retried on a later poll rather than
 * ending the run. The public Test methods reuse the same connect, send and retrieve helpers to
 * check the mail settings.
 */
using OpenPop.Mime;
using OpenPop.Mime.Decode;
using OpenPop.Mime.Header;
using Seagull.Framework.Collections;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Threading;
using Seagull.Integrations.Actions;
using Seagull.Integrations.Actions.ScriptHelpers;
using Seagull.Repository.FileTargets;
using Seagull.Scripting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// Settings are XML-serialized as attributes and elements; the DefaultValue attributes must
    /// match the values set in InitializeProperties_EmailTriggerIntegration, because XmlSerializer
    /// leaves out members equal to their DefaultValue and a newly constructed object must read them
    /// back to the same values.
    /// </summary>
    [Serializable]
    [XmlRoot("EmailTriggerIntegration")]
    public class EmailTriggerIntegration : Integration
    {
        //Validation constants 
        private static readonly int RetrySmtpInterval = 2000;
        /// <summary>
        /// Wait in milliseconds before OnRun polls again after a failed poll, used instead of the
        /// full CheckInterval.
        /// </summary>
        private static readonly int PollingMailBoxInterval = 2000;
        /// <summary>
        /// Only reported in the save-timeout message written by SaveSerializedSuffixFile.
        /// </summary>
        private static readonly int CheckSavedFileTimeout = 10000;
        /// <summary>
        /// Total attempts FaultToleranceConversation makes for a POP3 command failing with
        /// PopServerException, the first send included.
        /// </summary>
        private static readonly int RetryPop3Command = 3;
        /// <summary>
        /// With retry on, SendEmail keeps trying while its counter is at most this value: the
        /// counter runs 0 through 6, giving seven attempts and six waits of RetrySmtpInterval
        /// before the last error is rethrown.
        /// </summary>
        internal static readonly int RetrySmtpSend = 5;  //Retries of a failed email send. The retry setting is shared.

        #region Properties
        /// <summary>
        /// Milliseconds OnRun waits between successful polls; OnValidate rejects values below 20.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(60000)]
        public int CheckInterval { get; set; }

        /// <summary>
        /// Pattern matched against each mail's subject by GetMatchedMessages; OnRunValidate
        /// substitutes variables into it before the run starts.
        /// </summary>
        [System.ComponentModel.DefaultValue("*")]
        [XmlAttribute]
        public string Subject { get; set; }

        /// <summary>
        /// Only RegularExpression changes matching: ProcessTrigger passes true for the
        /// regular-expression flag in that case and false for any other filter type.
        /// </summary>
        [System.ComponentModel.DefaultValue(FilterType.Wildcard)]
        [XmlAttribute]
        public FilterType SubjectFilterType { get; set; }

        /// <summary>
        /// Applies to both the POP3 connection and the SMTP sends made by this class.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [XmlAttribute]
        public bool EnableSSL { get; set; }
        /// <summary>
        /// For StoreAndForward(old) use FordwardAndDelete(ing)
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(EmailArrivalAction.Delete)]
        public EmailArrivalAction EmailDetectionAction { get; set; }
        /// <summary>
        /// For StoreAndFordward
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        [XmlAttribute]
        public string ForwardTo { get; set; }

        /// <summary>
        /// Holds the POP3 and SMTP servers, ports, credentials and the timeout used across connect,
        /// retrieve and send.
        /// </summary>
        [XmlElement]
        public MailSetup MailSetup { get; set; }

        /// <summary>
        /// Body fires the actions once with the main body text; Attachments fires them once per
        /// attachment.
        /// </summary>
        [XmlElement]
        [System.ComponentModel.DefaultValue(MailContentSource.Body)]
        public MailContentSource ContentSource { get; set; }

        /// <summary>
        /// Folder in which each attachment's content is saved under the attachment's own file name
        /// when ContentSource is Attachments.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        [XmlElement]
        public FolderTarget AttachmentFolder { get; set; }

        /// <summary>
        /// File the body text is written to when ContentSource is Body; each save goes to a new
        /// serialized-suffix file derived from it.
        /// </summary>
        [XmlElement]
        [System.ComponentModel.DefaultValue(null)]
        public FileTarget BodyFile { get; set; }

        /// <summary>
        /// Its numeric value is used as a code page by SaveSerializedSuffixFile, so OnValidate
        /// checks it converts to a System.Text encoding.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding BodyFileEncoding { get; set; }

        [XmlIgnore]
        internal int TotalTransactedMessages
        {
            // Number of messages found in the mailbox at the last retrieval, whether they matched
            // the subject or not.
            get { return _emailMessages.Count; }
        }

        [XmlIgnore]
        internal EmailTriggerIntegrationErrorCodeList ErrorCodeList
        {
            // Added to by OnRun, ForwardEmail and SaveSerializedSuffixFile, and cleared when OnRun
            // starts.
            get { return _errorCodeList; }
        }

        [XmlIgnore]
        internal TriggerMailMessageList EmailMessages
        {
            // Full list from the latest ConnectAndRetrieveMessages, in descending message number
            // order.
            get { return _emailMessages; }
        }

        /// <summary>
        /// Counts poll passes of OnRun, incremented before each connect attempt whether or not the
        /// pass succeeds.
        /// </summary>
        [XmlIgnore]
        internal int OnRunLoopCount { get; set; }
        #endregion

        #region Internal fields

        /// <summary>
        /// It is for debugging reasons when connecting to the POP3 server, the connection is breaking for unknown reason. Maybe cause of a bug in OpenPop.
        /// Keeping connected to the POP3 server is working now. first kept alive for 10 second, then reduced to 3 second, then change back to 10 second.
        /// Setting to 3 second "Test: Test mailbox server that just disconnects connection" always ran into "The underlying connection was closed: A connection that was expected to be kept alive was closed by the server". 
        /// Also make "EmailTriggerIntegrationTests.Action_TestBoomEmailTrigger_EmptyAttachmentFolder_WithPop3SettingChanged()" Completed sucessfully
        /// </summary>
        internal int KeepConnectionInterval = 10000;

        //It keeps track of the email detection related errors.
        private EmailTriggerIntegrationErrorCodeList _errorCodeList = new EmailTriggerIntegrationErrorCodeList();

        //to keep track of all the email messages currently pending in the mailbox since last connection.
        private TriggerMailMessageList _emailMessages = new TriggerMailMessageList();
        //the emails need to be deleted when actions fire are successful.
        private TriggerMailMessageList _toBeDeletedMessages = new TriggerMailMessageList();
        /// <summary>
        /// One POP3 client reused for every connection: each poll connects it again,
        /// DisconnectTcpStream drops its streams, and the keep-alive task in ProcessTrigger sends
        /// on it too.
        /// </summary>
        protected readonly OpenPop.Pop3.Pop3Client _pop3Client = new OpenPop.Pop3.Pop3Client();
        #endregion


        #region Constructor
        /// <summary>
        /// Sets defaults, then points _secureProperties at this object so the Test methods and
        /// helpers can read settings before OnRun replaces it with the run's properties.
        /// </summary>
        public EmailTriggerIntegration()
        {
            InitializeProperties_EmailTriggerIntegration();
            // Keep a copy of the properties
            _secureProperties = this;
        }

        /// <summary>
        /// Restores every setting to its default, a fresh MailSetup included; the values mirror the
        /// DefaultValue attributes above, and TypeName is built from the localized default Name.
        /// </summary>
        public void InitializeProperties_EmailTriggerIntegration()
        {
            MailSetup = new MailSetup();
            CheckInterval = 60000;
            Subject = "*";
            SubjectFilterType = FilterType.Wildcard;
            EnableSSL = false;
            EmailDetectionAction = EmailArrivalAction.Delete;
            ForwardTo = string.Empty;
            ContentSource = MailContentSource.Body;
            AttachmentFolder = null;
            BodyFile = null;
            BodyFileEncoding = ActionTextEncoding.UnicodeUTF8;
            Name = Seagull.Integrations.Properties.Resources.DefaultValue_EmailTriggerIntegration_Name;
            TypeName = MakeIntegrationTypeName(Name);
        }
        #endregion

        #region Private properties/methods

        /// <summary>
        /// MailSetup.Timeout with a floor of 2000 ms: a setting of 500 gives 2000, while 15000
        /// stays 15000. Read through _secureProperties, so during a run it follows the run's
        /// properties.
        /// </summary>
        [XmlIgnore]
        private int ConversationTimeout
        {
            get
            {
                return _secureProperties.MailSetup.Timeout < 2000 ? 2000 : _secureProperties.MailSetup.Timeout; //The short timeout is around sending message and retrieving message, not including TCP connecton. 
            }
        }

        /// <summary>
        /// Settings the helpers actually read: this object until OnRun assigns the properties it
        /// was given.
        /// </summary>
        private EmailTriggerIntegration _secureProperties;
        /// <summary>
        /// Display message per error code, built on first use by
        /// ThrowEmailTriggerIntegrationException.
        /// </summary>
        private Dictionary<EmailTriggerIntegrationErrorCode, string> _warningMessages;
        /// <summary>
        /// Suffix counter passed by reference to CreateNextSerializedSuffixFile and shared by every
        /// body and attachment save of this instance.
        /// </summary>
        private int _serializedSuffix;
        #endregion

        #region Overrides

        /// <summary>
        /// Design-time checks that throw InvalidIntegrationActionException on the first problem
        /// found, naming the field; OnRunValidate repeats the checks that depend on variables once
        /// those are resolved.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            int intervalMinimum = 20;

            // The floor of 20 is in milliseconds, since CheckInterval is passed straight to
            // WaitInterval.
            if (this.CheckInterval < intervalMinimum)
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidCheckInterval, DisplayName, intervalMinimum);
            }
            if (string.IsNullOrEmpty(this.Subject))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidSubject, DisplayName);
            }
            // The body file and the attachment folder are optional, so they are only checked when
            // a path is given.
            if (!FileTarget.IsPathNullOrWhiteSpace(this.BodyFile))
            {
                ValidateWritableRepositoryFile(this.BodyFile, base.DisplayName);
            }
            if (!FolderTarget.IsPathNullOrWhiteSpace(this.AttachmentFolder))
            {
                ValidateWritableRepositoryFolder(this.AttachmentFolder, base.DisplayName);
            }
            // GetInvalidAddresses returns the offending addresses, and an empty result means every
            // entry passed.
            string invalidForwardAddress = EmailAddress.GetInvalidAddresses(this.ForwardTo);
            if (!string.IsNullOrEmpty(invalidForwardAddress))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidEmailFormat, DisplayName, "Forward email", invalidForwardAddress);
            }
            // The POP3 address is also the recipient of SendEmail(subject, body) and of
            // TestSendMessage.
            if (!EmailAddress.IsValid(this.MailSetup.Pop3.EmailAddress))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidEmailFormat, DisplayName, "POP3 email address", this.MailSetup.Pop3.EmailAddress);
            }
            // Forwarding needs an SMTP server; with plain Delete the SMTP server may be empty, but
            // the SMTP from address is still checked below.
            if (this.EmailDetectionAction == EmailArrivalAction.ForwardAndDelete)
            {
                if (string.IsNullOrEmpty(this.MailSetup.Smtp.MailServer))
                {
                    throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidEmptyString, this.DisplayName, "SMTP mail server");
                }
            }
            if (!EmailAddress.IsValid(this.MailSetup.Smtp.EmailAddressFrom))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidEmailFormat, this.DisplayName, "SMTP email address", this.MailSetup.Smtp.EmailAddressFrom);
            }
            if (string.IsNullOrEmpty(this.MailSetup.Pop3.UserName))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidEmptyString, this.DisplayName, "POP3 username");
            }
            if (string.IsNullOrEmpty(this.MailSetup.Pop3.Password.Value))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidEmptyString, this.DisplayName, "POP3 password");
            }

            //When not use pop3 setting in SMTP. User name and password are required
            if (this.MailSetup.Smtp.RequireAuthentication && !this.MailSetup.Smtp.UsePop3Setting)
            {
                if (string.IsNullOrEmpty(this.MailSetup.Smtp.UserName))
                {
                    throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidEmptyString, this.DisplayName, "SMTP username");
                }
                if (string.IsNullOrEmpty(this.MailSetup.Smtp.Password.Value))
                {
                    throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidEmptyString, this.DisplayName, "SMTP password");
                }
            }
            else if (this.EnableSSL && !this.MailSetup.Smtp.RequireAuthentication)
            {
                //Allowing use pop3 setting even it's wrong in theory, since the end users rely on the Smtp Login to be shown
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidSSLSettings, this.DisplayName);
            }

            // ToSystemTextEncoding throws for an encoding that cannot be provided, and its message
            // is passed on in the validation error.
            try
            {
                this.BodyFileEncoding.ToSystemTextEncoding();
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidCodePage, DisplayName, BodyFileEncoding, ex.Message);
            }
        }

        /// <summary>
        /// By now, no email detection related error will cause the Manager to disable.  Always retry with frequency.
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            // Substitutes run-time variables into the given properties and validates them; they
            // then become _secureProperties, so every helper reads the resolved values. Error
            // codes from an earlier run are cleared.
            OnRunValidate(actionContext, (EmailTriggerIntegration)actionProperties);
            _secureProperties = actionProperties as EmailTriggerIntegration;
            _errorCodeList.Clear();

            // Each pass is one poll: connect and download, fire actions, QUIT to commit deletions,
            // drop the stream, then wait CheckInterval. A new clone of the incoming context per
            // pass keeps variables set in one poll out of the next.
            while (base.KeepRunning)
            {
                ActionContext initialClonedContext = actionContext.Clone();
                ThrowIfCanceled();
                OnRunLoopCount++;

                try
                {
                    ConnectAndRetrieveMessages();
                    ProcessTrigger(initialClonedContext);
                    // QUIT is what makes the POP3 server remove the messages marked by
                    // DeleteTriggerMessage; if an exception skips it, the marks end with the
                    // dropped connection and those mails come back on the next poll, where
                    // RemoveDeletedMessages catches them.
                    QuitPop3Connection();
                    DisconnectTcpStream();
                    // Checked again so a stop requested during processing is not held up by a full
                    // CheckInterval.
                    if (base.KeepRunning)
                    {
                        WaitInterval(_secureProperties.CheckInterval);
                    }
                }
                catch (Exception ex)
                {
                    // The stream is dropped first on every failure, so the next pass starts with a
                    // new connection.
                    this.DisconnectTcpStream();
                    if (ex is OperationCanceledException)
                    {
                        // Cancellation ends the run instead of being logged as a poll error.
                        throw;
                    }
                    //The exception is triaged.
                    if (ex is EmailTriggerIntegrationException)
                    {
                        this.WriteMessage(initialClonedContext, ActionMessageLevel.Error, ex.Message);
                        // The error code is kept so ErrorCodeList shows which kinds of failure
                        // happened during the run.
                        _errorCodeList.Add(((EmailTriggerIntegrationException)ex).ErrorCode);
                    }
                    else
                    {
                        //other exception, log it and continue the polling
                        WriteMessage(initialClonedContext, ActionMessageLevel.Error, Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_Unknown, DisplayName, ex.FlattenMessage());
                    }
                    // After an error the poll is repeated after PollingMailBoxInterval, 2000 ms,
                    // instead of CheckInterval.
                    if (base.KeepRunning)
                    {
                        WaitInterval(PollingMailBoxInterval);   //When error is caught, e.g. unexpected error was caught and retry polling
                    }
                } //End Catch
            }
            // Reached only once KeepRunning turns false.
            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// Include:
        /// 1) Optional text file variables
        /// 2) Email from, sender, to, cc (List to Semicolon separated String), bcc
        /// 3) content type, description, locatino,
        /// 4) importance, messageID, mimeversion
        /// </summary>
        public override List<VariableInfo> GetBuiltInVariableInfoList()
        {
            // Starts from the base variables and the event-data variables for the content type,
            // then adds one entry per variable set by SetContextVariablesFromEmail, each with a
            // sample value.
            List<VariableInfo> infos = base.GetBuiltInVariableInfoList();
            infos.AddRange(GetBuiltInEventDataVariableInfoList(ContentData.ContentDataType));

            //Mail related build-it variables
            infos.Add(new VariableInfo("EmailSubject", typeof(string), "Subject"));
            infos.Add(new VariableInfo("CurrentEmailAttachmentName", typeof(string), "AttachmentName.dat"));
            infos.Add(new VariableInfo("EmailFrom", typeof(string), "sample@example.com"));
            infos.Add(new VariableInfo("EmailTo", typeof(string), "sample@example.com"));
            infos.Add(new VariableInfo("EmailCC", typeof(string), "sample@example.com"));
            infos.Add(new VariableInfo("EmailBCC", typeof(string), "sample@example.com"));
            infos.Add(new VariableInfo("EmailSender", typeof(string), "sample@example.com"));
            infos.Add(new VariableInfo("EmailContentDescription", typeof(string), "Description"));
            infos.Add(new VariableInfo("EmailContentLocation", typeof(string), "http://www.sample.com/images/ietflogo.gif"));
            infos.Add(new VariableInfo("EmailContentType", typeof(string), string.Empty));
            // Importance is typed as MailPriority and given no sample value.
            infos.Add(new VariableInfo("EmailImportance", typeof(System.Net.Mail.MailPriority), (Func<object>)null));
            infos.Add(new VariableInfo("EmailDateReceived", typeof(string), "M/d/yyyy"));
            infos.Add(new VariableInfo("EmailDateSent", typeof(string), "M/d/yyyy"));
            infos.Add(new VariableInfo("EmailMessageID", typeof(string), "33cdd74d6b89ab2250ecd75b40a41405@sample.com"));
            infos.Add(new VariableInfo("EmailMimeVersion", typeof(string), "1.0"));
            infos.Add(new VariableInfo("EmailReplyTo", typeof(string), "sample@example.com"));

            // Sorted by variable name with string.CompareTo, which compares in the current
            // culture.
            infos.Sort(delegate(VariableInfo info1, VariableInfo info2) { return info1.VariableName.CompareTo(info2.VariableName); });

            return infos;
        }

        #endregion

        #region Validating properties
        /// <summary>
        /// Runs at the start of each run because Subject and the paths may hold variables that only
        /// resolve then; resolved values are written back into the properties object, so all later
        /// polls reuse them.
        /// </summary>
        private void OnRunValidate(ActionContext actionContext, EmailTriggerIntegration properties)
        {
            //Runtime variables substitution, detect invalid value, throw exception
            properties.Subject = (actionContext.Variables.Substitute(properties.Subject));
            if (String.IsNullOrEmpty(properties.Subject))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidSubject, DisplayName);
            }
            string invalidForwardAddress = EmailAddress.GetInvalidAddresses(properties.ForwardTo);
            if (!string.IsNullOrEmpty(invalidForwardAddress))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidEmailFormat, DisplayName, "Forward email", invalidForwardAddress);
            }

            if (!FileTarget.IsPathNullOrWhiteSpace(properties.BodyFile))
            {
                // Paths are substituted only while unresolved variables remain, and are then
                // validated as writable with the resolved value.
                if (DynamicConcurrentDictionary.HasUnresolvedVariables(properties.BodyFile.Path))
                {
                    properties.BodyFile.Path = actionContext.Variables.SubstituteTwice(properties.BodyFile.Path);
                }
                ValidateWritableRepositoryFile(properties.BodyFile, DisplayName);
            }
            if (!FolderTarget.IsPathNullOrWhiteSpace(properties.AttachmentFolder))
            {
                if (DynamicConcurrentDictionary.HasUnresolvedVariables(properties.AttachmentFolder.Path))
                {
                    properties.AttachmentFolder.Path = actionContext.Variables.SubstituteTwice(properties.AttachmentFolder.Path);
                }
                ValidateWritableRepositoryFolder(properties.AttachmentFolder, DisplayName);
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Runs one POP3 step through CancellableAction.Run, handing over the client's
        /// CancelProcess as the way to abort it together with ConversationTimeout;
        /// ConnectPop3Server relies on a TimeoutException coming out of here to report a connect
        /// timeout.
        /// </summary>
        private void Conversation(Action method, CancellationToken cancelToken)
        {
            CancellableAction.Run(method, _pop3Client.CancelProcess, cancelToken, ConversationTimeout, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// FaultToleranceConversation always working with active tcp connection
        /// </summary>
        private void FaultToleranceConversation(Action action)
        {
            // Retries only PopServerException, up to RetryPop3Command attempts in total; any other
            // exception leaves on the first failure. Example: three server errors in a row rethrow
            // the third, while one error followed by a success returns after two sends.
            // ThrowIfCanceled before each try stops retrying once cancellation is requested.
            for (int triedTimes = 0; ; )
            {
                ThrowIfCanceled();
                try
                {
                    Conversation(action, CancelToken);
                    return;
                }
                catch (OpenPop.Pop3.Exceptions.PopServerException)
                {
                    triedTimes++;
                    if (triedTimes >= RetryPop3Command)
                    {
                        throw;
                    }
                }
            }
        } //End FaultToleranceConversation

        /// <summary>
        /// TcpConnection can be negotiated with mailserver. NoopConversation also be used to test timeout.
        /// </summary>
        private void KeepPop3Connection(int interval, WaitHandle completionEvent)
        {
            // Loop of the keep-alive task started by ProcessTrigger: sends one command, then waits
            // up to interval ms, ending as soon as completionEvent is set or cancellation is
            // requested and sending again otherwise. Example: with the 10000 ms
            // KeepConnectionInterval and actions taking 25 s, three commands go out, near 0, 10
            // and 20 s.
            Action noopConversation = null;
            while (true)
            {
                ThrowIfCanceled();
                try
                {
                    // The delegate is created once and reused for every keep-alive send.
                    noopConversation = noopConversation ?? (Action)(() =>
                    {
                        _pop3Client.SendCommand(OpenPop.Pop3.Pop3Command.State);   //"NOOP"
                    });
                    FaultToleranceConversation(noopConversation);   //This Conversation catches Popserverexception only
                    // WaitAny returns the index of the handle that was signalled, or WaitTimeout
                    // when interval passes with neither set.
                    if (WaitHandle.WaitAny(new WaitHandle[] { completionEvent, CancelToken.WaitHandle }, interval) != WaitHandle.WaitTimeout)
                    {
                        break;
                    }
                }
                catch (OpenPop.Pop3.Exceptions.PopServerException ex)
                {
                    // A server error that survived all retries is reported as
                    // Pop3ConnectionKickOff; the exception ends the task and reaches
                    // ProcessTrigger through WaitTplTask.
                    ThrowEmailTriggerIntegrationException(EmailTriggerIntegrationErrorCode.Pop3ConnectionKickOff, ex);
                }
            } //End while
        }//End method

        /// <summary>
        /// Always throws: wraps ex in an EmailTriggerIntegrationException carrying the error code
        /// and its display message, which OnRun logs and records. The messages are formatted once,
        /// with the timeout, display name and server current at the first call, and reused
        /// afterwards.
        /// </summary>
        private void ThrowEmailTriggerIntegrationException(EmailTriggerIntegrationErrorCode errorCode, Exception ex)
        {
            //The error code is mapped to specific warning message for display
            if (_warningMessages == null)
            {
                _warningMessages = new Dictionary<EmailTriggerIntegrationErrorCode, string>();
                _warningMessages.Add(EmailTriggerIntegrationErrorCode.Pop3ConnectingToServerTimeout, string.Format(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_Pop3ConnectingToServerTimeout, _secureProperties.MailSetup.Timeout, DisplayName));
                _warningMessages.Add(EmailTriggerIntegrationErrorCode.Pop3ConnectionError, string.Format(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_Pop3ConnectError, DisplayName));
                _warningMessages.Add(EmailTriggerIntegrationErrorCode.Pop3AuthenticationFailed, string.Format(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_AuthenticationFailed, DisplayName));
                _warningMessages.Add(EmailTriggerIntegrationErrorCode.RetrieveMessagesFailed, string.Format(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_RetrieveMessagesFailed, DisplayName));
                _warningMessages.Add(EmailTriggerIntegrationErrorCode.Pop3DeleteMailFailed, string.Format(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_Pop3DeleteMessageFailed, DisplayName));
                _warningMessages.Add(EmailTriggerIntegrationErrorCode.Pop3UpdateStateFailed, string.Format(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_UpdateStateFailed, DisplayName));
                _warningMessages.Add(EmailTriggerIntegrationErrorCode.Pop3ConnectionKickOff, string.Format(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_Pop3ConnectionKickedOff, DisplayName, _secureProperties.MailSetup.Pop3.MailServer));
            }
            throw new EmailTriggerIntegrationException(errorCode, _warningMessages[errorCode], ex);
        } //End ThrowEmailTriggerIntegrationException()

        /// <summary>
        /// Forwards the received email to the given addresses. Send failures are logged and recorded, not thrown.
        /// </summary>
        internal virtual void ForwardEmail(TriggerMailMessage received, List<MailAddress> addresses, ActionContext actionContext)
        {
            // With no forward addresses nothing is sent and no error is recorded.
            if (addresses.Count == 0)
            {
                return;
            }
            // The received MIME message is converted to a MailMessage, and its To list is replaced
            // by the forward addresses.
            MailMessage forwardMessage = received.MimeMessage.ToMailMessage();
            forwardMessage.To.Clear();
            foreach (MailAddress address in addresses)
            {
                forwardMessage.To.Add(address);
            }
            try
            {
                // Sent with retries; a failure after them is logged with the retry count and
                // recorded as SendEmailFailure, and ProcessTrigger still runs the actions and
                // deletes the mail.
                SendEmail(forwardMessage, true);
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    throw;
                }
                WriteMessage(actionContext, ActionMessageLevel.Error, Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_SmtpSendFailed, RetrySmtpSend, DisplayName, _secureProperties.MailSetup.Smtp.MailServer, ex.FlattenMessage());
                _errorCodeList.Add(EmailTriggerIntegrationErrorCode.SendEmailFailure);
            }
        }

        /// <summary>
        /// candidateMessages be out of date and removed if it's in _toBeDeletedMessage list 
        /// Note: if it is already in the _toBeDeletedMessages, delete it. Otherwise, add it to the mailmessages to trigger.
        /// </summary>
        private TriggerMailMessageList RemoveDeletedMessages(TriggerMailMessageList candidateMessages)
        {
            // Mails are compared by BodyBoundary, not by message number, because POP3 numbers
            // belong to one session. A candidate matching a mail processed earlier whose deletion
            // was never committed is marked for deletion again under its current number instead of
            // triggering twice. Example: a mail handled in one poll whose QUIT failed is back in
            // the next poll with the same boundary; it is deleted here, and QUIT then clears
            // _toBeDeletedMessages.
            TriggerMailMessageList triggerMessages = new TriggerMailMessageList();

            foreach (var candidate in candidateMessages)
            {
                TriggerMailMessage toBeDeletedMessage = _toBeDeletedMessages.Find(toBeDeleted => candidate.BodyBoundary == toBeDeleted.BodyBoundary);
                if (toBeDeletedMessage == null)
                {
                    triggerMessages.Add(candidate);
                }
                else
                {
                    DeleteTriggerMessage(candidate); //This email was actively processed, but due to my polling, detected as new email. Remove it.
                }
            }
            return triggerMessages;
        } //End method 

        /// <summary>
        /// Writes the event date and time, the content, the attachment name and header fields into
        /// the mail's context. Most variables are set only when their source is present, so an
        /// absent header leaves whatever the cloned context already held; importance and sent date
        /// are always written.
        /// </summary>
        private void SetContextVariablesFromEmail(ActionContext actionContext, string contents, TriggerMailMessage triggerMsg, MessagePart attachment)
        {
            // Local time, month/day/year without zero padding, and 24-hour time with an unpadded
            // hour such as 9:05:07.
            actionContext.Variables["EventDate"] = DateTime.Now.ToString("M/d/yyyy");
            actionContext.Variables["EventTime"] = DateTime.Now.ToString("H:mm:ss");
            if (!string.IsNullOrEmpty(contents))    //Not throwing exceptions for empty email content. It's flexible set. E.g. do stuff to delete empty emails
            {
                // The content is split into EventData variables by the ContentData settings, and
                // the raw text is kept as InitialEventData.
                _secureProperties.ContentData.SaveToVariables(contents, actionContext.Variables, "EventData");
                actionContext.Variables["InitialEventData"] = contents;
            }

            if (attachment != null && !string.IsNullOrEmpty(attachment.FileName))
            {
                actionContext.Variables["CurrentEmailAttachmentName"] = attachment.FileName;
            }


            MessageHeader messageHeader = triggerMsg.MimeMessage.Headers;
            if (!string.IsNullOrEmpty(messageHeader.Subject))
            {
                actionContext.Variables["EmailSubject"] = messageHeader.Subject;
            }

            //special treatment, some could be empty
            if (messageHeader.From != null && !string.IsNullOrWhiteSpace(messageHeader.From.Address))
            {
                actionContext.Variables["EmailFrom"] = messageHeader.From.Address;
            }
            if (messageHeader.To != null && messageHeader.To.Count > 0)
            {
                actionContext.Variables["EmailTo"] = EmailAddress.ConvertMailAddressListToString(messageHeader.To);
            }
            if (messageHeader.Cc != null && messageHeader.Cc.Count > 0)
            {
                actionContext.Variables["EmailCC"] = EmailAddress.ConvertMailAddressListToString(messageHeader.Cc);
            }
            if (messageHeader.Bcc != null && messageHeader.Bcc.Count > 0)
            {
                actionContext.Variables["EmailBCC"] = EmailAddress.ConvertMailAddressListToString(messageHeader.Bcc);
            }
            if (messageHeader.Sender != null && !string.IsNullOrWhiteSpace(messageHeader.Sender.Address))
            {
                actionContext.Variables["EmailSender"] = messageHeader.Sender.Address;
            }
            if (!string.IsNullOrEmpty(messageHeader.ContentDescription))
            {
                actionContext.Variables["EmailContentDescription"] = messageHeader.ContentDescription;
            }
            if (!string.IsNullOrEmpty(messageHeader.ContentLocation))
            {
                actionContext.Variables["EmailContentLocation"] = messageHeader.ContentLocation;
            }
            if (messageHeader.ContentType != null)
            {
                actionContext.Variables["EmailContentType"] = messageHeader.ContentType.ToString();
            }
            actionContext.Variables["EmailImportance"] = messageHeader.Importance;
            if (messageHeader.Received != null && messageHeader.Received.Count > 0)
            {
                // Only the first Received header supplies the received date.
                actionContext.Variables["EmailDateReceived"] = messageHeader.Received[0].Date.ToString("M/d/yyyy");
            }
            actionContext.Variables["EmailDateSent"] = messageHeader.DateSent.ToString("M/d/yyyy");
            if (messageHeader.MessageId != null && !string.IsNullOrEmpty(messageHeader.MessageId.ToString()))
            {
                actionContext.Variables["EmailMessageID"] = messageHeader.MessageId.ToString();
            }
            if (!string.IsNullOrEmpty(messageHeader.MimeVersion))
            {
                actionContext.Variables["EmailMimeVersion"] = messageHeader.MimeVersion;
            }
            var mailAddressCollection = messageHeader.ReplyToList;
            if (mailAddressCollection != null && mailAddressCollection.Count > 0)
            {
                actionContext.Variables["EmailReplyTo"] = EmailAddress.ConvertMailAddressListToString(mailAddressCollection);
            }

        }//End SetContextVariablesFromEmail

        /// <summary>
        /// Builds the save path for one attachment inside the folder, or returns null when there is
        /// no folder or no usable name. Path.GetFileName keeps only the last part of the sender's
        /// file name, so a/b/report.pdf becomes report.pdf and the file stays in the folder; empty
        /// names, "." and ".." are refused, and any exception from the path calls also gives null.
        /// </summary>
        private static FileTarget GetFilePathAttachment(FolderTarget folder, MessagePart attachment)
        {
            if (FolderTarget.IsPathNullOrWhiteSpace(folder))
                return null;
            try
            {
                string fileName = Path.GetFileName(attachment.FileName);
                if (string.IsNullOrWhiteSpace(fileName) || fileName == "." || fileName == "..")
                    return null;
                return new FileTarget() { Path = Path.Combine(folder.Path, fileName) };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reading the Folder property resolves the path, and a failure there is reported as an
        /// invalid path; SaveFileUtility then checks the folder can be written. Its
        /// InvalidIntegrationActionException is rewrapped with the unwritable-folder message and
        /// any other exception as an invalid path, so the specific catch must stay first.
        /// </summary>
        private void ValidateWritableRepositoryFolder(FolderTarget folderTarget, string displayName)
        {
            try
            {
                var folder = folderTarget.Folder;
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidFilePath, displayName, folderTarget.Path, ex.Message);
            }

            try
            {
                SaveFileUtility.ValidateWritable(folderTarget);
            }
            catch (InvalidIntegrationActionException ex)
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_UnwritableFolderTarget, 
                    folderTarget.Path, ex.Message);
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidFilePath, displayName, folderTarget.Path, ex.Message);
            }

        } //End ValidateWritableRepositoryFolder

        /// <summary>
        /// Same checks as the folder version, preceded by a check that the path has a non-empty
        /// file-name part.
        /// </summary>
        private void ValidateWritableRepositoryFile(FileTarget fileTarget, string displayName)
        {
            if (string.Equals(Seagull.Repository.Path.GetFileName(fileTarget.Path), string.Empty))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_EmptyFileName, (object)displayName);
            }

            ////Validate it has a location of the file
            try
            {
                var file = fileTarget.File;
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidFilePath, (object)displayName, (object)fileTarget.Path, (object)ex.Message);
            }

                 try
            {
                SaveFileUtility.ValidateWritable(fileTarget);
            }
            catch (InvalidIntegrationActionException ex)
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_UnwritableFileTarget,
                    displayName, fileTarget.Path, ex.Message);
            }
                 catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_InvalidFilePath, displayName, fileTarget.Path, ex.Message);
            }


        } //End ValidateWritableRepositoryFile

        /// <summary>
        /// Saves the contents into the next serialized suffix file of the target. Errors are logged and recorded, not thrown.
        /// </summary>
        private void SaveSerializedSuffixFile(FileTarget fileTarget, string contents, ActionContext actionContext)
        {
            // Nothing is saved when no target path is given.
            if (FileTarget.IsPathNullOrWhiteSpace(fileTarget))
            {
                return;
            }
            string savedFileName = string.Empty;
            try
            {
                // The next free suffix file is created and its path written back into the target,
                // advancing _serializedSuffix by reference; the content is then encoded with the
                // code page from BodyFileEncoding and written there.
                fileTarget.Path = fileTarget.File.CreateNextSerializedSuffixFile(ref _serializedSuffix, CancelToken);
                byte[] buffer = Encoding.GetEncoding((int)_secureProperties.BodyFileEncoding).GetBytes(contents);
                fileTarget.File.WriteAllBytes(buffer, CancelToken);
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    throw;
                }
                // A timeout and other errors get different messages; both record SaveFileFailure
                // and let FireActions go on to run the actions.
                if (ex is TimeoutException)
                {
                    WriteMessage(actionContext, ActionMessageLevel.Error, Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_SaveFileTimeout, savedFileName, CheckSavedFileTimeout, DisplayName);
                }
                else
                {
                    WriteMessage(actionContext, ActionMessageLevel.Error, Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_SaveFileError, savedFileName, DisplayName, ex.FlattenMessage());
                }
                _errorCodeList.Add(EmailTriggerIntegrationErrorCode.SaveFileFailure);
            }
        }

        /// <summary>
        /// Returns after interval ms, or as soon as cancellation is requested, without throwing;
        /// the caller's next ThrowIfCanceled or KeepRunning check ends the work.
        /// </summary>
        private void WaitInterval(int interval)
        {
            CancelToken.WaitHandle.WaitOne(interval);
        }

        /// <summary>
        /// Order matters: variables are set before the content is saved and before actions run, so
        /// the actions see this mail's values. The trigger count goes up once per call, as a
        /// success only when RunActions returned and Actions reports success; an exception counts
        /// as a failure and is rethrown.
        /// </summary>
        private void FireActions(ActionContext actionContext, string contents, TriggerMailMessage triggerMsg, MessagePart attachment, FileTarget fileTarget)
        {
            bool result = false;
            try
            {
                SetContextVariablesFromEmail(actionContext, contents, triggerMsg, attachment);
                SaveSerializedSuffixFile(fileTarget, contents, actionContext);
                RunActions(actionContext);
                result = Actions.RunSuccessfully;
            }
            catch
            {
                result = false;
                throw;
            }
            finally
            {
                IncreaseTriggerCount(result);
            }
        }

        private void ProcessTrigger(ActionContext actionContext)
        {
            // Matches the downloaded mails against the subject and drops those already handled,
            // then handles each remaining mail in retrieval order: forward if configured, fire
            // actions under a keep-alive task, remember the mail as processed and mark it deleted.
            // The deletion takes effect at the QUIT that OnRun sends afterwards.
            TriggerMailMessageList candidateMessages = _emailMessages.GetMatchedMessages(_secureProperties.Subject, _secureProperties.SubjectFilterType == FilterType.RegularExpression);
            //isn't possible that message get delete due to the previous process that never read the messages again.  So I need to remove the stale messages
            var triggeredMessages = RemoveDeletedMessages(candidateMessages);


            foreach (TriggerMailMessage triggerMsg in triggeredMessages)
            {
                ThrowIfCanceled();  //Anytime Integration service or the integration is disabled, stop processing WriteMessage
                // Stops between mails once the run is told to stop; mails not reached stay on the
                // server.
                if (!base.KeepRunning)
                {
                    break;
                }

                // Each mail works on its own clone of the poll's context, so headers of one mail
                // do not show up in the variables of the next.
                ActionContext messageContext = actionContext.Clone();
                // Forwarding comes before the actions, and its failures do not stop them.
                if (_secureProperties.EmailDetectionAction == EmailArrivalAction.ForwardAndDelete)
                {
                    ForwardEmail(triggerMsg, EmailAddress.ExtractAddresses(_secureProperties.ForwardTo, null), messageContext);
                }

                // The event tells the keep-alive task to stop; that task runs KeepPop3Connection
                // so the POP3 session gets traffic while the actions run.
                ManualResetEvent completedEvent = new ManualResetEvent(false);
                //Starting the long running CONNECTION with the POP3 server
                var connectionTask = Task.Factory.StartNew(() => KeepPop3Connection(KeepConnectionInterval, completedEvent), CancelToken);
                try
                {
                    //IF SAVING ATTACHEMNTS
                    if (ContentSource == MailContentSource.Attachments)
                    {
                        // One FireActions call per attachment, all on the same message context,
                        // each with its own save path in AttachmentFolder; a mail with no
                        // attachments fires nothing but is still deleted.
                        foreach (MessagePart attachment in triggerMsg.MimeMessage.FindAllAttachments())
                        {
                            FireActions(messageContext, attachment.GetBodyAsText(), triggerMsg, attachment, GetFilePathAttachment(_secureProperties.AttachmentFolder, attachment));

                            if (!base.KeepRunning)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        string contents = triggerMsg.MimeMessage.GetMainBodyAsText();
                        FireActions(messageContext, contents, triggerMsg, null, _secureProperties.BodyFile);
                    }
                    // Reached only when every FireActions call returned; after an exception the
                    // mail is neither remembered nor marked, and it is seen again on the next
                    // poll.
                    _toBeDeletedMessages.Add(triggerMsg); //After process completed, add to be deleted, preventing duplication when emails are detected again
                }
                finally
                {
                    // Set in finally so the keep-alive task stops even when an action throws.
                    completedEvent.Set();   //Close the long connection with the server
                }
                // Waits up to ConversationTimeout for the keep-alive task to finish before
                // DeleteTriggerMessage sends on the same client; an error the task ended with is
                // rethrown here.
                WaitTplTask(connectionTask, ConversationTimeout);
                DeleteTriggerMessage(triggerMsg);   //delete the email from the Pop3 mailbox
            } //End for item
        } //End method ProcessTrigger

        /// <summary>
        /// Wait throws AggregateException when the task faulted; an
        /// EmailTriggerIntegrationException inside is preferred, so OnRun records its error code,
        /// otherwise the first inner exception is thrown. Returning without an exception does not
        /// mean the task finished, since Wait returns false on timeout.
        /// </summary>
        private void WaitTplTask(Task tpl, int timeout)
        {
            try
            {
                tpl.Wait(timeout, CancelToken);
            }
            catch (AggregateException aggExceptions)
            {
                foreach (Exception ex in aggExceptions.Flatten().InnerExceptions)
                {
                    if (ex is EmailTriggerIntegrationException)
                    {
                        throw ex as EmailTriggerIntegrationException;
                    }
                }
                throw aggExceptions.Flatten().InnerExceptions[0];
            }
        } //End method WaitTplTask

        /// <summary>
        /// If the mail server is not configured properly or not a valid POP3 server, we will got timeout exception 
        /// </summary> 
        internal void ConnectPop3Server(CancellationToken cancelToken)
        {
            // Two steps with separate error codes: a connect timeout, any other connect failure,
            // or a failed login. Cancellation passes through unchanged in both steps.
            try
            {
                Conversation(() =>
                    {
                        _pop3Client.Connect(_secureProperties.MailSetup.Pop3.MailServer,
                                        _secureProperties.MailSetup.Pop3.IncomingPort,
                                        _secureProperties.EnableSSL, ConversationTimeout);
                }, cancelToken);
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    throw;
                }
                if (ex is TimeoutException)
                {
                    // ThrowEmailTriggerIntegrationException always throws, so the timeout case
                    // never reaches the general connection error below.
                    ThrowEmailTriggerIntegrationException(EmailTriggerIntegrationErrorCode.Pop3ConnectingToServerTimeout, ex);
                }
                ThrowEmailTriggerIntegrationException(EmailTriggerIntegrationErrorCode.Pop3ConnectionError, ex);
            }

            try
            {
                Conversation(() =>
                    {
                        _pop3Client.Authenticate(_secureProperties.MailSetup.Pop3.UserName, _secureProperties.MailSetup.Pop3.Password.Value);
                }, cancelToken);
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    throw;
                }
                ThrowEmailTriggerIntegrationException(EmailTriggerIntegrationErrorCode.Pop3AuthenticationFailed, ex);
            }
        } //End method ConnectPop3Server
 
        /// <summary> 
        /// Connects to the POP3 server and retrieves all messages currently in the mailbox.
        /// </summary>
        internal void ConnectAndRetrieveMessages()
        {
            // The list is emptied before connecting, so after a failed connect it is empty rather
            // than holding the previous poll's mails.
            int totalMessages = 0;
            _emailMessages.Clear();
            ConnectPop3Server(CancelToken);
            try
            {
                // The count and every download share one Conversation call and its timeout.
                Conversation(() =>
                {
                    totalMessages = _pop3Client.GetMessageCount();
                    // Downloaded from the highest message number down to 1, each mail keeping its
                    // number as MessageIndex for the later delete. Example: with 3 messages the
                    // list holds numbers 3, 2, 1.
                    for (int messageNo = totalMessages; messageNo >= 1; messageNo--)
                    {
                        var triggerMailMessage = new TriggerMailMessage(messageNo) { MimeMessage = _pop3Client.GetMessage(messageNo) };
                        _emailMessages.Add(triggerMailMessage);
                    }
                } , CancelToken);               
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    throw;
                }
                ThrowEmailTriggerIntegrationException(EmailTriggerIntegrationErrorCode.RetrieveMessagesFailed, ex);
            }
        } //End method ConnectAndRetrieveMessages

        /// <summary> 
        /// Sends the QUIT command, so that the messages marked for deletion are removed from the mailbox.
        /// </summary>
        internal void QuitPop3Connection()
        {
            // QUIT makes the server remove the messages marked in this session, so the list of
            // processed mails is cleared only after it succeeds; any failure, after
            // FaultToleranceConversation's retries, becomes Pop3UpdateStateFailed and the list is
            // kept for RemoveDeletedMessages.
            try
            {
                FaultToleranceConversation(
                    () => _pop3Client.SendCommand(OpenPop.Pop3.Pop3Command.QuitAndUpdate)); //"Q"
                _toBeDeletedMessages.Clear();
            }
            catch (Exception ex)
            {
                ThrowEmailTriggerIntegrationException(EmailTriggerIntegrationErrorCode.Pop3UpdateStateFailed, ex);
            }
        }

        //Disconnect a tcp connection              
        internal void DisconnectTcpStream()
        {
            // Drops the client's streams without a QUIT, so deletions marked in the session are
            // not committed.
            _pop3Client.DisconnectStreams();
        }

        /// <summary> 
        /// Marks the processed trigger email for deletion. It is removed after the QUIT command is sent.
        /// </summary> 
        internal void DeleteTriggerMessage(TriggerMailMessage message)
        {
            // Only a server error that persists after the retries is mapped to
            // Pop3DeleteMailFailed; other exceptions propagate as they are.
            try
            {
                FaultToleranceConversation(() => _pop3Client.DeleteMessage(message.MessageIndex));
            }
            catch (OpenPop.Pop3.Exceptions.PopServerException ex)
            {
                ThrowEmailTriggerIntegrationException(EmailTriggerIntegrationErrorCode.Pop3DeleteMailFailed, ex);
            }
        }//End method 

        /// <summary> 
        /// This method is going to be used to sending the email 
        /// </summary> 
        internal void SendEmail(MailMessage mailMessage, bool retry)
        {
            // Any exception, cancellation included, is caught here, and with retry false it is
            // rethrown at once. ThrowIfCanceled at the top of each pass ends the retries once
            // cancellation is requested.
            for (int tried = 0; ; )
            {
                ThrowIfCanceled();
                try
                {
                    SendEmailAction.SmtpSendEmail(mailMessage, _secureProperties.MailSetup, _secureProperties.EnableSSL, CancelToken);
                    return;
                }
                catch
                {
                    if (retry && (tried <= RetrySmtpSend))
                    {
                        WaitInterval(RetrySmtpInterval);
                        tried++;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary> 
        /// Sends an email with the given subject and body to the POP3 email address
        /// </summary> 
        internal void SendEmail(string subject, string body, bool retry)
        {
            // Builds a mail from the SMTP from address to the POP3 mailbox address, so the
            // integration can send to its own inbox.
            MailMessage mail = new MailMessage();
            mail.From = new MailAddress(_secureProperties.MailSetup.Smtp.EmailAddressFrom,
                                        _secureProperties.MailSetup.Smtp.EmailAddressFrom);
            mail.Subject = subject;
            mail.BodyEncoding = Encoding.UTF8;
            if (!string.IsNullOrEmpty(body))
            {
                mail.Body = body;
                mail.AlternateViews.Clear();
                // When a body is given it is also the only alternate view, plain text in UTF-8
                // with 7-bit transfer encoding; an empty body leaves the mail with no body.
                AlternateView plainView = AlternateView.CreateAlternateViewFromString(body, mail.BodyEncoding, MediaTypeNames.Text.Plain);
                plainView.TransferEncoding = TransferEncoding.SevenBit;
                mail.AlternateViews.Add(plainView);
            }
            mail.To.Add(new MailAddress(_secureProperties.MailSetup.Pop3.EmailAddress, null));
            SendEmail(mail, retry);
        }

        /// <summary>
        /// Sleeps in 100 ms steps for about 2000 ms and returns true; if cancellation is seen
        /// during that time it sleeps about 6000 ms more in 300 ms steps and then throws
        /// OperationCanceledException. Example: a cancel at 500 ms ends with the exception about
        /// 6.5 s after the start.
        /// </summary>
        public static bool TestMock(CancellationToken cancelToken)
        {
            DateTime beginSleep = DateTime.Now;
            while ((DateTime.Now - beginSleep).TotalMilliseconds < 2000)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    DateTime startWaiting = DateTime.Now;                                    
                    while ((DateTime.Now - startWaiting).TotalMilliseconds < 6000)
                    {
                        Thread.Sleep(300);
                    }
                    cancelToken.ThrowIfCancellationRequested();
                }
                Thread.Sleep(100);
            }    
            return true;
        } //End TestMock

        /// <summary>
        /// Sends one mail, with no retry, whose subject is testSubject, to the POP3 address under
        /// the display name TestSendMessage, after checking that the SMTP server, user name and
        /// both addresses are set. TestCheckSentTestMessage then looks for it by the same subject.
        /// </summary>
        public void TestSendMessage(string testSubject, CancellationToken cancelToken)
        {
            ValidateTestSmtpServer();
            if (string.IsNullOrEmpty(_secureProperties.MailSetup.Smtp.EmailAddressFrom))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_TestInvalid_SmtpEmailAddressFromEmpty);
            }
            if (string.IsNullOrEmpty(_secureProperties.MailSetup.Pop3.EmailAddress))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_TestInvalid_Pop3EmailAddressEmpty);
            }

            var mailSetup = _secureProperties.MailSetup;
            var enableSsl = _secureProperties.EnableSSL;
            var mailTo = "TestSendMessage";

            Seagull.Integrations.Actions.SendEmailAction.SmtpSendEmail(new MailMessage
            {
                From = new MailAddress(mailSetup.Smtp.EmailAddressFrom, mailSetup.Smtp.EmailAddressFrom),
                Subject = testSubject,
                BodyEncoding = Encoding.UTF8,
                To = { new MailAddress(mailSetup.Pop3.EmailAddress, mailTo) }
            }, mailSetup, enableSsl, cancelToken);
        } //End TestSendMessage


        public void TestConnectPop3Server(CancellationToken cancelToken)
        {
            // Connects and logs in, then sends QUIT; the stream is dropped even when a step
            // throws, so no session stays open.
            ValidateTestConnectPop3Server();
            try
            {
                    ConnectPop3Server(cancelToken);
                    QuitPop3Connection();
            }
            finally
            {
                DisconnectTcpStream();
            }
        }

        /// <summary>
        /// Must be:
        /// 1) pop3 message can be retrieved
        /// 2) next send the deletion command to remove the test email message
        /// </summary>
        public void TestCheckSentTestMessage(string testSubject, CancellationToken cancelToken, int checkSentTimeout = 60000)
        {
            // Polls until exactly one mail matches testSubject with the regular-expression flag
            // off, then marks it deleted and commits with QUIT. With no match or more than one, it
            // quits, waits 3000 ms and tries again until checkSentTimeout ms have passed, then
            // throws. Example: the default 60000 ms allows about twenty polls when each connection
            // is quick.
            ValidateTestConnectPop3Server();
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            TriggerMailMessageList messageList = null;
            do
            {
                try
                {
                    ConnectAndRetrieveMessages();
                    messageList = _emailMessages.GetMatchedMessages(testSubject, false);
                    if (messageList != null && messageList.Count == 1)
                    {
                        DeleteTriggerMessage(messageList[0]);
                        QuitPop3Connection();
                        return;
                    }
                    QuitPop3Connection();
                    // The wait returns early on cancellation, and ThrowIfCancellationRequested
                    // then throws OperationCanceledException.
                    cancelToken.WaitHandle.WaitOne(3000);
                    cancelToken.ThrowIfCancellationRequested();
                }
                finally
                {
                    DisconnectTcpStream();
                }
            } while (watch.ElapsedMilliseconds < checkSentTimeout);

            // A plain Exception with a resource message once the time is used up.
            throw new Exception(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_TestMessageNotFound); 
        }

        private void ValidateTestSmtpServer()
        {
            // Needs an SMTP server, and a user name when authentication is required without
            // reusing the POP3 login.
            if (string.IsNullOrEmpty(_secureProperties.MailSetup.Smtp.MailServer))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_TestInvalid_SmtpServerEmpty);
            }
            if (_secureProperties.MailSetup.Smtp.RequireAuthentication
                && !(_secureProperties.MailSetup.Smtp.UsePop3Setting)
                && (string.IsNullOrEmpty(_secureProperties.MailSetup.Smtp.UserName)))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_TestInvalid_SmtpUserNameEmpty);
            }
        }
        private void ValidateTestConnectPop3Server()
        {
            // Needs a POP3 server and user name before any connection is attempted.
            if (string.IsNullOrEmpty(_secureProperties.MailSetup.Pop3.MailServer))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_TestInvalid_Pop3MailServerEmpty);
            }
            if (string.IsNullOrEmpty(_secureProperties.MailSetup.Pop3.UserName))
            {
                throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_EmailTriggerIntegration_TestInvalid_Pop3UserNameEmpty);
            }
        }
        #endregion
    } //End EmailTriggerIntegration

}//End namespace
