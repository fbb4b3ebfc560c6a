using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Seagull.BtSystem.Support;
using Seagull.Framework.Collections;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Serialization;
using Seagull.Framework.Win32;
using Seagull.Integrations.Properties;
using Seagull.Repository.FileTargets;
using Seagull.Scripting;
using Seagull.Security;

namespace Seagull.Integrations
{
    /// <summary>
    /// The base of every integration ("trigger") and action: its saved properties, and the engine that
    /// validates, runs (on a TPL task, with condition, retries, timeout and cancel), logs and replays it.
    /// </summary>
    [XmlRoot("Action")]
    [Serializable]
    public abstract class IntegrationAction : ICloneable
    {
        private static readonly Log _log = new Log();

        private VariableDictionary _variables = new VariableDictionary();
        private DynamicConcurrentDictionary _logFields;
        private ActionMessageCollection _messages;
        private PerformanceCounterDictionary _performanceCounters;
        private ActionRunStopWatch _stopWatch;
        private CancellationTokenSource _cancelSource;
        private Impersonation _impersonation;
        private int _errorCount;
        private int _warningCount;
        private int _messageNumber;
        private string _lastErrorMessage;

        /// <summary>Raised after each run of the action has ended, whatever its outcome.</summary>
        public event Action<IntegrationAction> OnRunEndedEvent;

        public IntegrationAction()
        {
            InitializeProperties_IntegrationAction();
            InitializeObjectFields_IntegrationAction();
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
            GUID = Guid.NewGuid();
            MinimumMessageLevel = ActionMessageLevel.Error;
            Credentials = new ActionCredentials();
            TypeName = string.Empty;
            FailureRetries = 0;
            // Milliseconds, so the default is 10 seconds between retries.
            RetryInterval = 10000;
        }

        /// <summary>
        /// Sets the run-time fields (not saved) to their start state; a clone gets its own.
        /// </summary>
        internal virtual void InitializeObjectFields()
        {
            InitializeObjectFields_IntegrationAction();
        }

        private void InitializeObjectFields_IntegrationAction()
        {
            _logFields = new VariableDictionary();
            _messages = new ActionMessageCollection();
            _performanceCounters = new PerformanceCounterDictionary();
            _stopWatch = new ActionRunStopWatch();
            _cancelSource = new CancellationTokenSource();
            CancelToken = _cancelSource.Token;
            Status = IntegrationActionStatus.Created;
            LogFields["ActionName"] = (Func<string>)(() => Name);
            LogFields["ActionGUID"] = (Func<string>)(() => GUID.ToString());
            LogFields["ParentGUID"] = (Func<string>)(() => ParentGUID.ToString());
        }

        #region Public Serialized Properties

        [XmlAttribute]
        [DefaultValue("")]
        public string Name { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public string Description { get; set; }

        [XmlAttribute("ID")]
        public Guid GUID { get; set; }

        [XmlAttribute]
        [DefaultValue(ActionRunType.Always)]
        public ActionRunType RunType { get; set; }

        [XmlAttribute]
        public bool IgnoreErrors { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool ReturnVariablesInResponse { get; set; }

        [XmlElement]
        public ActionConditionExpression ConditionExpression { get; set; }

        [XmlElement]
        public ActionCredentials Credentials { get; set; }

        [XmlIgnore]
        public dynamic Variables { get { return _variables; } }

        [XmlElement("Variables")]
        public VariableDictionary Private_VariableDictionary { get { return _variables; } set { _variables = value ?? new VariableDictionary(); } }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool ShowStackTraceOnError { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool MessagingEnabled { get; set; }

        [XmlAttribute, DefaultValue(ActionMessageLevel.Error)]
        public ActionMessageLevel MinimumMessageLevel { get; set; }

        /// <summary>Milliseconds one run may take; -1 waits without limit.</summary>
        [XmlAttribute, DefaultValue(-1)]
        public int Timeout { get; set; }

        [XmlAttribute, DefaultValue(0)]
        public int FailureRetries { get; set; }

        [XmlAttribute, DefaultValue(10000)]
        public int RetryInterval { get; set; }

        public bool ShouldSerializePrivate_VariableDictionary()
        {
            return Private_VariableDictionary.Count > 0;
        }

        public bool ShouldSerializeCredentials()
        {
            return Credentials.IsValid();
        }

        #endregion

        #region Public Non-serialized Properties

        [XmlIgnore]
        public string TypeName { get; set; }

        [XmlIgnore]
        public string DisplayName
        {
            get { return string.IsNullOrEmpty(Name) ? TypeName : Name; }
        }

        [XmlIgnore]
        public bool Enabled
        {
            get { return RunType != ActionRunType.Never; }
            set { RunType = value ? ActionRunType.Always : ActionRunType.Never; }
        }

        [XmlIgnore]
        public IntegrationAction Parent { get; set; }

        [XmlIgnore]
        public Guid ParentGUID { get; set; }

        /// <summary>
        /// The configured action this running copy was made from; status, counts and messages of
        /// the copy are reported on it as well.
        /// </summary>
        [XmlIgnore]
        public IntegrationAction SourceReplica { get; set; }

        [XmlIgnore]
        public IntegrationActionStatus Status { get; internal set; }

        /// <summary>The context the last run ended with (null until a run has completed).</summary>
        [XmlIgnore]
        public ActionContext Result { get; internal set; }

        [XmlIgnore]
        public virtual ActionResponse Response
        {
            get
            {
                IActionResponse response = Result != null ? Result.Response : null;
                return UpdateActionContextResponse(this, Result != null ? (VariableDictionary)Result.Variables : null, response as ActionResponse) as ActionResponse;
            }
        }

        [XmlIgnore]
        public string LastErrorMessage
        {
            get { return _lastErrorMessage ?? string.Empty; }
            internal set { _lastErrorMessage = value; }
        }

        [XmlIgnore]
        public int ErrorCountSinceStart { get { return _errorCount; } }

        [XmlIgnore]
        public int WarningCountSinceStart { get { return _warningCount; } }

        [XmlIgnore]
        public ActionRunStatistics RunTimeStatistics { get { return _stopWatch.RunTimeStatistics; } }

        [XmlIgnore]
        public bool IsActionGroup { get { return this is ActionGroup; } }

        [XmlIgnore]
        public ActionMessageCollection MessageCollection { get { return _messages; } }

        /// <summary>Fields written with every log entry of this action (values are Func&lt;string&gt;).</summary>
        [XmlIgnore]
        public dynamic LogFields { get { return _logFields; } }

        [XmlIgnore]
        public DynamicConcurrentDictionary LogFieldsDictionary { get { return _logFields; } }

        [XmlIgnore]
        public PerformanceCounterDictionary PerformanceCounters { get { return _performanceCounters; } }

        [XmlIgnore]
        public CancellationToken CancelToken { get; set; }

        [XmlIgnore]
        public Task<ActionContext> TplTask { get; internal set; }

        [XmlIgnore]
        public bool ValidationPassed { get; internal set; }

        [XmlIgnore]
        public bool IsValidationPassedFlagSet { get; internal set; }

        /// <summary>The lowest installed edition that runs this action; None runs everywhere.</summary>
        [XmlIgnore]
        public virtual BtEdition MinimumRequiredEdition { get { return BtEdition.None; } }

        #endregion

        #region Static Methods

        public static T FromXML<T>(string xml) where T : new()
        {
            if (string.IsNullOrEmpty(xml))
                throw new ArgumentException("The xml string must not be empty or null.");

            return Serializer.FromString<T>(xml);
        }

        internal static string MakeIntegrationTypeName(string name)
        {
            return string.Format(Resources.Integration_TypeName_Template, name);
        }

        internal static string MakeActionTypeName(string name)
        {
            return string.Format(Resources.Action_TypeName_Template, name);
        }

        /// <summary>Adds to target each variable of source whose name it does not hold yet.</summary>
        public static void UnionVariableList(List<VariableInfo> source, List<VariableInfo> target)
        {
            if (source == null || target == null)
                return;
            foreach (VariableInfo info in source)
            {
                if (!target.Any(x => x.VariableName == info.VariableName))
                    target.Add(info);
            }
        }

        #endregion

        #region Serialization and copies

        public virtual string ToXML()
        {
            return Serializer.ToString(this);
        }

        /// <summary>A deep copy through the saved form, with its own run-time fields.</summary>
        public virtual object Clone()
        {
            IntegrationAction copy;
            try
            {
                copy = (IntegrationAction)typeof(IntegrationAction).GetMethod("FromXML").MakeGenericMethod(GetType()).Invoke(null, new object[] { ToXML() });
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format(Resources.Msg_CloneActionFailed, DisplayName, ex.FlattenMessage()), ex);
            }
            copy.Parent = Parent;
            copy.ParentGUID = ParentGUID;
            copy.CancelToken = CancelToken;
            copy.OnClonePrivateFields(this);
            return copy;
        }

        /// <summary>Copies the run-time fields a copy shares with its source (log fields, counters).</summary>
        internal virtual void OnClonePrivateFields(IntegrationAction sourceAction)
        {
            if (sourceAction == null)
                return;
            foreach (var field in sourceAction.LogFieldsDictionary.Dictionary)
                LogFieldsDictionary[field.Key] = field.Value;
            PerformanceCounters.CopyFrom(sourceAction.PerformanceCounters);
            SourceReplica = sourceAction.SourceReplica ?? sourceAction;
        }

        public virtual IntegrationAction Find(Guid actionGUID)
        {
            return GUID == actionGUID ? this : null;
        }

        public int GetMaxRunCountUntilSuccess()
        {
            // An integration or action group runs once; its actions retry on their own.
            if (this is Integration || this is ActionGroup)
                return 1;
            return FailureRetries > 0 ? FailureRetries + 1 : 1;
        }

        #endregion

        #region Run

        public virtual void Run(bool validate = true)
        {
            Run(new ActionContext(), validate);
        }

        public virtual void Run(ActionContext actionContext, bool validate = true)
        {
            if (CancelToken.IsCancellationRequested)
                ResetCancel();
            Run(CancelToken, actionContext ?? new ActionContext(), validate);
        }

        internal virtual void Run(CancellationToken cancelToken, ActionContext actionContext, bool validate = true)
        {
            StartNewTask(cancelToken, actionContext, TaskCreationOptions.None, validate);
        }

        /// <summary>Runs on a new context with the given token, on this thread when runSynchronously is set.</summary>
        public void Run(CancellationToken cancelToken, bool validate, bool runSynchronously)
        {
            if (runSynchronously)
                RunSynchronously(cancelToken, new ActionContext(), validate);
            else
                Run(cancelToken, new ActionContext(), validate);
        }

        /// <summary>The file with its file system's variables resolved.</summary>
        protected static FileTarget ResolveFileSystem(FileTarget file, DynamicConcurrentDictionary variables)
        {
            return file.ResolveFileSystem(variables);
        }

        /// <summary>A copy of an action, linked back to it as its source replica.</summary>
        protected static IntegrationAction Clone(IntegrationAction action)
        {
            return (IntegrationAction)action.Clone();
        }

        public virtual void RunSynchronously(bool validate = true)
        {
            if (CancelToken.IsCancellationRequested)
                ResetCancel();
            RunSynchronously(CancelToken, new ActionContext(), validate);
        }

        internal virtual void RunSynchronously(CancellationToken cancelToken, ActionContext actionContext, bool validate = true)
        {
            TplTask = CreateNewTplTask(cancelToken, actionContext, TaskCreationOptions.None, validate);
            try
            {
                TplTask.RunSynchronously();
            }
            catch (InvalidOperationException)
            {
                // The token was already canceled: the task has ended without running.
            }
        }

        /// <summary>Replays a logged event: the action runs again on the variables it had then.</summary>
        public virtual void Playback(IntegrationActionState actionState)
        {
            Run(CancelToken, ActionContext.FromActionState(actionState), false);
        }

        public virtual void PlaybackSynchronously(IntegrationActionState actionState)
        {
            RunSynchronously(CancelToken, ActionContext.FromActionState(actionState), false);
        }

        protected void StartNewTask(CancellationToken cancelToken, ActionContext actionContext, TaskCreationOptions options, bool validate)
        {
            TplTask = CreateNewTplTask(cancelToken, actionContext, options, validate);
            try
            {
                TplTask.Start();
            }
            catch (InvalidOperationException)
            {
                // The token was already canceled: the task has ended without running.
            }
        }

        /// <summary>
        /// Makes the (unstarted) task of one run. The task faults when the run fails and the action
        /// does not ignore errors; it ends canceled when the token is canceled.
        /// </summary>
        internal Task<ActionContext> CreateNewTplTask(CancellationToken cancelToken, ActionContext actionContext, TaskCreationOptions options, bool validate = false)
        {
            Status = IntegrationActionStatus.WaitingToRun;
            UpdateReplicaStatus();
            _stopWatch.Initialize();
            return new Task<ActionContext>(state => RunTask((ActionContext)state, cancelToken, validate), actionContext ?? new ActionContext(), cancelToken, options);
        }

        private ActionContext RunTask(ActionContext actionContext, CancellationToken cancelToken, bool validate)
        {
            CancelToken = cancelToken;
            Status = IntegrationActionStatus.Running;
            UpdateReplicaStatus();
            _stopWatch.Start();
            PerformanceCounters.Increment(ActionSDKPerformanceCounters.ActionExecutions);
            try
            {
                if (validate)
                    Validate();

                if (!Enabled)
                {
                    WriteMessage(actionContext, ActionMessageLevel.Trace, Resources.Msg_ActionNotEnabled, DisplayName);
                    Status = IntegrationActionStatus.RanToCompletion;
                    Result = actionContext;
                    return actionContext;
                }

                // The variables saved with the action (an integration's or a group's) are set for it
                // and for the actions after it.
                if (Private_VariableDictionary.Count > 0)
                    ((VariableDictionary)actionContext.Variables).MergeFrom(Private_VariableDictionary);

                ActionContext result = RunWithRetries(actionContext);
                Result = result;
                Status = IntegrationActionStatus.RanToCompletion;
                return result;
            }
            catch (Exception ex) when (IsCancel(ex))
            {
                Status = IntegrationActionStatus.Canceled;
                WriteMessage(actionContext, ActionMessageLevel.Info, Resources.Msg_ActionCanceled, DisplayName);
                OnRunCanceled(actionContext);
                throw new OperationCanceledException(cancelToken);
            }
            catch (Exception ex)
            {
                Status = IntegrationActionStatus.Faulted;
                LastErrorMessage = ex.FlattenMessage();
                LogExceptions(actionContext, ex);
                PerformanceCounters.Increment(ActionSDKPerformanceCounters.ActionErrors);
                PerformanceCounters.SetValue(ActionSDKPerformanceCounters.ActionErrorCountSinceStart, _errorCount);
                actionContext.Variables.LastErrorMessage = LastErrorMessage;
                OnRunException(ex, actionContext);
                if (IgnoreErrors)
                {
                    // The error is logged and the run goes on as though the action succeeded.
                    Result = actionContext;
                    return actionContext;
                }
                throw;
            }
            finally
            {
                _stopWatch.Stop();
                PerformanceCounters.SetValue(ActionSDKPerformanceCounters.ActionRunTime, RunTimeStatistics.RunTimeMilliseconds);
                UpdateReplicaStatus();
                WriteMessage(actionContext, ActionMessageLevel.Trace, Resources.Msg_ActionEndeded, DisplayName, Status);
                var handler = OnRunEndedEvent;
                if (handler != null)
                    handler(this);
            }
        }

        private bool IsCancel(Exception ex)
        {
            var aggregate = ex as AggregateException;
            if (aggregate != null)
                return aggregate.Flatten().InnerExceptions.All(IsCancel);
            return ex is OperationCanceledException && CancelToken.IsCancellationRequested;
        }

        private ActionContext RunWithRetries(ActionContext actionContext)
        {
            int maxRuns = GetMaxRunCountUntilSuccess();
            for (int run = 1; ; run++)
            {
                ThrowIfCanceled();
                // Each attempt works on its own copy of the context and of the action's properties.
                ActionContext runContext = actionContext.Clone();
                runContext.Response = actionContext.Response;
                try
                {
                    ActionContext result = RunWithTimeout(runContext);
                    actionContext.MergeFrom(result);
                    actionContext.Response = result.Response;
                    return actionContext;
                }
                catch (Exception ex) when (!IsCancel(ex) && run < maxRuns)
                {
                    WriteMessage(actionContext, ActionMessageLevel.Warning, Resources.Msg_Action_Rerun, DisplayName, ex.FlattenMessage(), run, maxRuns - 1, RetryInterval);
                    if (CancelToken.WaitHandle.WaitOne(Math.Max(0, RetryInterval)))
                        ThrowIfCanceled();
                }
            }
        }

        private ActionContext RunWithTimeout(ActionContext actionContext)
        {
            IntegrationAction actionCopy = this is Integration ? this : (IntegrationAction)Clone();
            if (Timeout <= 0)
                return RunAction(actionContext, actionCopy);

            var task = Task.Run(() => RunAction(actionContext, actionCopy));
            if (!task.Wait(Timeout, CancelToken))
            {
                actionCopy.Cancel();
                throw new TimeoutException(string.Format("{0}: {1} ms", DisplayName, Timeout));
            }
            return task.Result;
        }

        /// <summary>One run of the action: its condition, then OnRun on the given copy of its properties.</summary>
        protected internal virtual ActionContext RunAction(ActionContext actionContext, IntegrationAction actionCopy)
        {
            if (ConditionExpression != null && !string.IsNullOrWhiteSpace(ConditionExpression.Expression) && RunType == ActionRunType.UseConditionExpression && !RunCondition(actionContext))
                return actionContext;

            bool attached = AttachCredentials(false);
            try
            {
                ActionContext result = OnRun(actionContext, actionCopy) ?? actionContext;
                OnRunEnded(result);
                result.Response = UpdateActionContextResponse(actionCopy, result.Variables, result.Response);
                return result;
            }
            finally
            {
                if (attached)
                    DetachCredentials(false);
            }
        }

        protected virtual ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            return actionContext;
        }

        protected virtual void OnRunEnded(ActionContext actionContext)
        {
        }

        protected virtual void OnRunException(Exception exception, ActionContext actionContext)
        {
        }

        protected virtual void OnRunCanceled(ActionContext actionContext)
        {
        }

        /// <summary>Compiles the condition (C# or VB) with the context's variables and returns its value.</summary>
        protected bool RunCondition(ActionContext actionContext)
        {
            ICodeTemplate template;
            if (ConditionExpression.Language == ActionConditionLanguage.VB)
                template = new ActionConditionTemplateVB { VariableDictionary = (VariableDictionary)actionContext.Variables };
            else
                template = new ActionConditionTemplateCSharp { VariableDictionary = (VariableDictionary)actionContext.Variables };
            template.Parameters.Expression = ConditionExpression.Expression;
            template.Parameters.ExpressionReturnType = typeof(bool);

            var engine = new CodeEngine(template);
            var results = engine.Compile();
            if (results.Errors.HasErrors)
            {
                var errors = string.Join(Environment.NewLine, results.Errors.Cast<System.CodeDom.Compiler.CompilerError>().Where(e => !e.IsWarning).Select(e => e.ErrorText));
                throw new InvalidIntegrationActionException(Resources.Msg_ConditionFailed, DisplayName, errors);
            }
            bool value = engine.RunExpression<bool>();
            WriteMessage(actionContext, ActionMessageLevel.Trace, Resources.Msg_ConditionCheck, DisplayName, ConditionExpression.Expression, value);
            return value;
        }

        /// <summary>Fills the context's response from this action's state.</summary>
        protected internal virtual IActionResponse UpdateActionContextResponse(IntegrationAction action, VariableDictionary variables, IActionResponse response)
        {
            var actionResponse = response as ActionResponse ?? new ActionResponse();
            actionResponse.ID = action.GUID;
            actionResponse.Name = action.Name;
            actionResponse.Enabled = action.Enabled;
            actionResponse.ErrorCountSinceStart = ErrorCountSinceStart;
            actionResponse.WarningCountSinceStart = WarningCountSinceStart;
            actionResponse.ActionStatus = Status;
            actionResponse.Validated = ValidationPassed;
            actionResponse.LastErrorMessage = LastErrorMessage;
            if (action.MessagingEnabled)
                actionResponse.Messages = MessageCollection.ToList();
            if (action.ReturnVariablesInResponse && variables != null && variables.Count > 0)
                actionResponse.VariablesDictionary = variables;
            return actionResponse;
        }

        /// <summary>Waits for the running task; the status tells how it ended.</summary>
        public WaitStatus Wait()
        {
            return Wait(System.Threading.Timeout.Infinite);
        }

        public WaitStatus Wait(int millisecondsTimeout)
        {
            Task task = TplTask;
            if (task == null)
                return WaitStatus.None;
            try
            {
                if (!task.Wait(millisecondsTimeout))
                    return WaitStatus.Timedout;
            }
            catch (AggregateException)
            {
            }
            if (task.IsCanceled)
                return WaitStatus.Canceled;
            return task.IsFaulted ? WaitStatus.Faulted : WaitStatus.Completed;
        }

        #endregion

        #region Cancel

        public virtual void Cancel()
        {
            WriteMessage(null, ActionMessageLevel.Trace, Resources.Msg_SubmitCancelRequest, DisplayName);
            _cancelSource.Cancel();
        }

        protected internal virtual void ResetCancel()
        {
            if (_cancelSource.IsCancellationRequested || CancelToken.IsCancellationRequested)
            {
                _cancelSource = new CancellationTokenSource();
                CancelToken = _cancelSource.Token;
            }
        }

        public void ThrowIfCanceled()
        {
            CancelToken.ThrowIfCancellationRequested();
            _cancelSource.Token.ThrowIfCancellationRequested();
        }

        #endregion

        #region Validation and edition

        /// <summary>Checks the action's settings (OnValidate); throws InvalidIntegrationActionException.</summary>
        protected internal virtual void Validate()
        {
            try
            {
                ValidateMinimumRequiredEdition(false);
                OnValidate();
                ValidationPassed = true;
            }
            catch (Exception e)
            {
                ValidationPassed = false;
                LastErrorMessage = e.FlattenMessage();
                WriteMessage(null, ActionMessageLevel.Error, Resources.Msg_ActionFailedValidation, DisplayName, LastErrorMessage);
                if (e is InvalidIntegrationActionException)
                    throw;
                throw new InvalidIntegrationActionException(e.Message);
            }
            finally
            {
                IsValidationPassedFlagSet = true;
            }
        }

        protected virtual void OnValidate()
        {
        }

        /// <summary>
        /// Throws when the installed edition is below the action's MinimumRequiredEdition (with
        /// includeActions, also for the actions an integration or group holds).
        /// </summary>
        protected void ValidateMinimumRequiredEdition(bool includeActions)
        {
            BtEdition required = MinimumRequiredEdition;
            if (required != BtEdition.None)
            {
                BtEdition installed = Licensing.Edition;
                if (installed == BtEdition.None || installed == BtEdition.ExpiredTrial || EditionRank(installed) < EditionRank(required))
                    throw new InvalidIntegrationActionException(Resources.Msg_IntegrationAction_RequireEditionToRun, DisplayName, required);
                if (Licensing.IsTrial)
                    WriteMessage(null, ActionMessageLevel.Warning, Resources.Msg_IntegrationAction_TrialWarning, DisplayName);
            }
            if (!includeActions)
                return;
            var group = this is Integration ? ((Integration)this).Actions : this as ActionGroup;
            if (group != null)
                group.ForEach(a => { if (a != this) a.ValidateMinimumRequiredEdition(false); });
        }

        private static int EditionRank(BtEdition edition)
        {
            switch (edition)
            {
                case BtEdition.EnterpriseAutomationEdition: return 4;
                case BtEdition.AutomationEdition: return 3;
                case BtEdition.Professional: return 2;
                case BtEdition.Basic: return 1;
                default: return 0;
            }
        }

        #endregion

        #region Messages and log

        public virtual void SetLogField(string fieldName, Func<string> value)
        {
            LogFieldsDictionary[fieldName] = value;
        }

        /// <summary>Writes a message to the log with this action's log fields; kept in the message collection when messaging is on.</summary>
        public void WriteMessage(ActionContext actionContext, ActionMessageLevel level, string format, params object[] args)
        {
            WriteLogMessage(actionContext, level, 1, format, args);
        }

        /// <summary>Writes the message that marks an event; the action's state goes with it so it can be played back.</summary>
        public void WriteEventMessage(ActionContext actionContext, string format, params object[] args)
        {
            WriteLogMessage(actionContext, ActionMessageLevel.Info, this is Integration ? 2 : 3, format, args);
        }

        private void WriteLogMessage(ActionContext actionContext, ActionMessageLevel level, int messageType, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            if (level == ActionMessageLevel.Error)
            {
                Interlocked.Increment(ref _errorCount);
                LastErrorMessage = text;
                if (SourceReplica != null && SourceReplica != this)
                {
                    Interlocked.Increment(ref SourceReplica._errorCount);
                    SourceReplica.LastErrorMessage = text;
                }
            }
            else if (level == ActionMessageLevel.Warning)
            {
                Interlocked.Increment(ref _warningCount);
                if (SourceReplica != null && SourceReplica != this)
                    Interlocked.Increment(ref SourceReplica._warningCount);
            }

            if (MessagingEnabled && level >= MinimumMessageLevel)
            {
                var message = new ActionMessage { ActionName = DisplayName, Level = level, Text = text };
                MessageCollection.Add(message);
                if (SourceReplica != null && SourceReplica != this)
                    SourceReplica.MessageCollection.Add(message);
            }

            var fields = new Dictionary<string, object>();
            foreach (var field in LogFieldsDictionary.Dictionary)
            {
                var getter = field.Value as Func<string>;
                fields[field.Key] = getter != null ? getter() : field.Value;
            }
            fields["MessageNumber"] = Interlocked.Increment(ref _messageNumber);
            fields["MessageTimestampTicks"] = DateTime.Now.Ticks;
            fields["MessageType"] = messageType;
            fields["Source"] = TypeName;
            if (actionContext != null && messageType != 1)
            {
                var state = new IntegrationActionState
                {
                    IntegrationActionPropertiesXml = ToXML(),
                    State = (VariableDictionary)actionContext.Variables
                };
                // The message's log fields (file, integration and action GUIDs) tell a playback where the state belongs.
                foreach (var field in fields)
                    state.Fields.Add(field.Key, field.Value);
                fields["IntegrationActionState"] = state.ToXml();
            }
            _log.Write(ToLogLevel(level), fields, text);
        }

        private static LogLevel ToLogLevel(ActionMessageLevel level)
        {
            switch (level)
            {
                case ActionMessageLevel.Error: return LogLevel.Error;
                case ActionMessageLevel.Warning: return LogLevel.Warning;
                case ActionMessageLevel.Info: return LogLevel.Info;
                default: return LogLevel.Trace;
            }
        }

        /// <summary>Logs an error with its inner exceptions (and the stack trace when ShowStackTraceOnError is on).</summary>
        public void LogExceptions(ActionContext actionContext, Exception exception)
        {
            WriteMessage(actionContext, ActionMessageLevel.Error, "{0}: {1}", DisplayName, exception.FlattenMessage());
            if (ShowStackTraceOnError)
                WriteMessage(actionContext, ActionMessageLevel.Error, Resources.Msg_StackTrace, exception.StackTrace);
        }

        public virtual void ResetLastErrorMessage()
        {
            LastErrorMessage = string.Empty;
        }

        /// <summary>Clears the messages and counts of earlier runs.</summary>
        public void ResetRunLog()
        {
            MessageCollection.Clear();
            Interlocked.Exchange(ref _errorCount, 0);
            Interlocked.Exchange(ref _warningCount, 0);
            ResetLastErrorMessage();
        }

        private void UpdateReplicaStatus()
        {
            if (SourceReplica != null && SourceReplica != this)
                SourceReplica.Status = Status;
        }

        #endregion

        #region Credentials

        /// <summary>
        /// Runs the thread as the action's account (or the parent's, when force is off and the
        /// action has none). Returns false when no account is set or the logon is refused.
        /// </summary>
        protected bool AttachCredentials(bool force)
        {
            ActionCredentials credentials = force ? GetActionCredentials() : (Credentials != null && Credentials.IsValid() ? Credentials : null);
            if (credentials == null || _impersonation != null)
                return false;
            var impersonation = new Impersonation();
            string password = credentials.Password != null ? credentials.Password.Value : string.Empty;
            int error = impersonation.LogonUser(string.IsNullOrEmpty(credentials.Domain) ? null : credentials.Domain, credentials.UserName, password, LogonType.Interactive);
            if (error != 0)
            {
                impersonation.Dispose();
                WriteMessage(null, ActionMessageLevel.Warning, Resources.Msg_ActionLogonUserFailed, DisplayName, credentials.FullUserName, error);
                return false;
            }
            _impersonation = impersonation;
            return true;
        }

        protected void DetachCredentials(bool force)
        {
            if (_impersonation != null)
            {
                _impersonation.Dispose();
                _impersonation = null;
            }
        }

        /// <summary>The account the action runs as: its own, else the nearest parent's; null for none.</summary>
        protected ActionCredentials GetActionCredentials()
        {
            for (IntegrationAction action = this; action != null; action = action.Parent)
            {
                if (action.Credentials != null && action.Credentials.IsValid())
                    return action.Credentials;
            }
            return null;
        }

        /// <summary>The user the label engine shows interactive jobs to: the action's account, else the process user.</summary>
        protected string GetInteractiveUser()
        {
            ActionCredentials credentials = GetActionCredentials();
            return credentials != null ? credentials.FullUserName : WindowsIdentity.GetCurrent().Name;
        }

        #endregion

        #region Variables

        public virtual List<VariableInfo> GetInputVariableInfoList()
        {
            var variableList = new List<VariableInfo>();
            for (IntegrationAction child = this; child.Parent is ActionGroup; child = child.Parent)
                CollectPreviousActionOutputVariables((ActionGroup)child.Parent, child, variableList);
            return variableList;
        }

        /// <summary>The variables the action sets: its own saved variables (unconditional: also when it is disabled).</summary>
        public virtual List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            var variableList = new List<VariableInfo>();
            if (!unconditional && !Enabled)
                return variableList;
            foreach (var variable in Private_VariableDictionary.Dictionary)
                variableList.Add(new VariableInfo(variable.Key, variable.Value != null ? variable.Value.GetType() : null, variable.Value));
            return variableList;
        }

        /// <summary>Adds the output variables of the actions before currentAction in the group (all of them for a null action).</summary>
        protected void CollectPreviousActionOutputVariables(ActionGroup actionGroup, IntegrationAction currentAction, List<VariableInfo> variableList)
        {
            for (int i = 0; i < actionGroup.Count; i++)
            {
                if (actionGroup[i] == currentAction)
                    return;
                if (actionGroup[i] is ActionGroup)
                    CollectPreviousActionOutputVariables((ActionGroup)actionGroup[i], null, variableList);
                else
                    UnionVariableList(actionGroup[i].GetOutputVariableInfoList(false), variableList);
            }
        }

        #endregion

        #region Performance counters

        protected internal virtual void CreatePerformanceCounters(string parentPath, StringBuilder log = null)
        {
            string path = parentPath + "/" + GUID.ToString();
            foreach (string name in GetPerformanceCounterNames())
            {
                PerformanceCounters.Add(path, name);
                if (log != null)
                    log.Append(path + "/" + name + "\n");
            }
        }

        protected internal virtual void RemovePerformanceCounters()
        {
            PerformanceCounters.Clear(true);
        }

        public virtual void ResetPerformanceCounters()
        {
            foreach (string name in PerformanceCounters.ToList())
                PerformanceCounters.ResetValue(name);
        }

        protected internal virtual List<string> GetPerformanceCounterNames()
        {
            return new List<string>
            {
                ActionSDKPerformanceCounters.ActionRunTime,
                ActionSDKPerformanceCounters.ActionExecutions,
                ActionSDKPerformanceCounters.ActionErrors,
                ActionSDKPerformanceCounters.ActionErrorCountSinceStart
            };
        }

        #endregion

        #region Property file

        /// <summary>The file that keeps the action's state between runs (under the common application data folder).</summary>
        [XmlIgnore]
        public string DefaultPropertyFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Seagull", "Integrations", GUID.ToString() + ".xml");
            }
        }

        public T ReadPropertiesFromFile<T>() where T : new()
        {
            string path = DefaultPropertyFilePath;
            if (!File.Exists(path))
                return default(T);
            return FromXML<T>(File.ReadAllText(path));
        }

        public bool SavePropertiesToFile()
        {
            try
            {
                string path = DefaultPropertyFilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, ToXML());
                return true;
            }
            catch (Exception ex)
            {
                _log.Warning("Unable to save the properties of {0}: {1}", DisplayName, ex.Message);
                return false;
            }
        }

        #endregion
    }
}
