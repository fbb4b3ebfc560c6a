/*
 * Defines an abstract integration that owns a group of child actions, runs that group once per
 * event, and counts successful and failed triggers against optional limits. Run clears counters,
 * counters and logs, refuses to start when the startup type is Disabled, seeds the context
 * variables, hands its cancel token to every child and starts a long-running task; a continuation
 * on that task reports when a trigger limit was reached. RunActions is the per-event path: it
 * stamps an event GUID into the log fields of the integration and of the group, then runs the
 * group either synchronously (waiting and merging results) or fire-and-forget. Most overrides
 * forward to Actions first and then to the base class, so cancellation, performance counters,
 * lookup, cloning and log fields cover the whole tree. The variable-info methods list built-in and
 * custom variables, each list in sorted order.
 */
using Seagull.Framework;
using Seagull.Framework.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Seagull.Integrations {
    [Serializable]
    [XmlRoot("Integration")]
    public abstract class Integration : IntegrationAction {
        /// <summary>
        /// Sets the defaults that the DefaultValue attributes below declare; -1 on both limits
        /// means unlimited, because KeepRunning treats any value of zero or less as no limit.
        /// Assigning Actions here already runs the setter, which links the new group back to this
        /// integration.
        /// </summary>
        public void InitializeProperties_Integration() {
            Actions = new ActionGroup();
            MaxTriggerCount = -1;
            StartupType = IntegrationStartupType.Manual;
            ContentData = new ContentData();
            IgnoreErrors = true;
            MaxFailedTriggerCount = -1;
        }

        // Loading sets a new group in place of the constructor's, so each group set here is
        // linked back and given the integration's log fields.
        [XmlElement("ActionGroup")]
        public ActionGroup Actions { get { return _actions; } set { _actions = value; InitializeObjectFields_Integration(); } }
        /// <summary>
        /// Counts successes and failures together; for example, with 5, KeepRunning turns false
        /// once SuccessTriggerCount plus FailedTriggerCount reaches 5.
        /// </summary>
        [DefaultValue(-1)]
        [XmlAttribute()]
        public int MaxTriggerCount { get; set; }
        /// <summary>
        /// Counts only failures, checked independently of MaxTriggerCount.
        /// </summary>
        [XmlAttribute()]
        [DefaultValue(-1)]
        public int MaxFailedTriggerCount { get; set; }
        [DefaultValue(IntegrationStartupType.Manual)]
        [XmlAttribute]
        public IntegrationStartupType StartupType { get; set; }
        [XmlElement]
        public ContentData ContentData { get; set; }

        // attributes
        private ActionGroup _actions;
        /// <summary>
        /// Both counters change only through Interlocked calls, so increments from concurrent
        /// events are not lost.
        /// </summary>
        private int _successTriggerCount = 0;
        private int _failedTriggerCount = 0;
        /// <summary>
        /// Guid.Empty means no event GUID is fixed, so the parameterless MarkIntegrationEvent makes
        /// a fresh one each time; the Guid overload stores a value that later calls reuse.
        /// </summary>
        protected Guid _eventGUID = Guid.Empty;

        /// <summary>
        /// The Actions setter already linked the group once; the second call rewrites the same
        /// links and log fields, then the integration is detached from any parent.
        /// </summary>
        public Integration() {
            InitializeProperties_Integration();
            InitializeObjectFields_Integration();

            ParentGUID = Guid.Empty;
            Parent = null;
        }

        #region attribute properties
        [XmlIgnore]
        public int TriggerCount {
            get { return SuccessTriggerCount + FailedTriggerCount; }
        }

        [XmlIgnore]
        public int FailedTriggerCount {
            get { return _failedTriggerCount; }
            // Only ResetTriggerCount uses these private setters; increments go straight to the
            // field.
            private set { Interlocked.Exchange(ref _failedTriggerCount, value); }
        }

        [XmlIgnore]
        public int SuccessTriggerCount {
            get { return _successTriggerCount; }
            private set { Interlocked.Exchange(ref _successTriggerCount, value); }
        }

        [XmlIgnore]
        internal bool KeepRunning {
            // Runs ValidateMinimumRequiredEdition(false) on every read. Example: MaxTriggerCount
            // 10, MaxFailedTriggerCount 3, 4 successes and 3 failures gives false, because the
            // failure limit is reached even though the total is 7.
            get {
                ValidateMinimumRequiredEdition(false);
                return (MaxTriggerCount <= 0 || TriggerCount < MaxTriggerCount) && (MaxFailedTriggerCount <= 0 || FailedTriggerCount < MaxFailedTriggerCount);
            }
        }
        #endregion

        /// <summary>
        /// Every reset happens before the Disabled check, so even a refused start leaves counters,
        /// performance counters and the run log cleared, and no task is started.
        /// </summary>
        public override void Run(ActionContext integrationActionContext, bool validate = true) {
            ResetCancel();
            Actions.ResetCancel();
            ResetTriggerCount();
            ResetPerformanceCounters();
            ResetRunLog();
            Actions.ResetLastErrorMessage();

            if (StartupType == IntegrationStartupType.Disabled) {
                WriteMessage(null, ActionMessageLevel.Error, Properties.Resources.Msg_Integration_CannotStart_Disabled, DisplayName);
                return;
            }

            WriteMessage(null, ActionMessageLevel.Info, Properties.Resources.Msg_IntegrationStarting, DisplayName);

            if (integrationActionContext == null)
            {
                integrationActionContext = new ActionContext();
            }

            integrationActionContext.Variables["IntegrationName"] = Name;
            integrationActionContext.Variables["IntegrationDescription"] = Description;
            // The token is read once, so the children and the task started below all use the same
            // token.
            CancellationToken taskCancelToken = CancelToken;

            Actions.ForEach(x => x.CancelToken = taskCancelToken);

            if (validate) {
                Validate();
            }

            bool throwError = false;

            StartNewTask(taskCancelToken, integrationActionContext, TaskCreationOptions.PreferFairness | TaskCreationOptions.LongRunning, throwError);

            // once the task has completed, report whether the integration stopped because a trigger limit was reached.
            if (TplTask != null) {
                // The continuation is tied to the same token, so a run cancelled before its task
                // ends writes no stop message. The trigger-count limit is tested first; when both
                // limits are reached, only that message is written.
                TplTask.ContinueWith(ant => {
                    if (MaxTriggerCount > 0 && TriggerCount >= MaxTriggerCount) {
                        WriteMessage(integrationActionContext, ActionMessageLevel.Info, Properties.Resources.Msg_Integration_Stop_For_MaxTriggerCount, DisplayName);
                    } else if (MaxFailedTriggerCount > 0 && FailedTriggerCount >= MaxFailedTriggerCount) {
                        WriteMessage(integrationActionContext, ActionMessageLevel.Info, Properties.Resources.Msg_Integration_Stop_For_MaxFailedTriggerCount, DisplayName);
                    }
                },
                taskCancelToken, // Cancellation token
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default
                );
            }
        }

        public override void Playback(IntegrationActionState actionState) {
            // A new GUID is stored in _eventGUID, so the parameterless MarkIntegrationEvent inside
            // RunActions reuses it for this playback instead of making another; this variant does
            // not wait for the actions.
            ActionContext playbackContext = ActionContext.FromActionState(actionState);
            MarkIntegrationEvent(Guid.NewGuid());
            RunActions(playbackContext, CancelToken, false);
        }

        public override void PlaybackSynchronously(IntegrationActionState actionState) {
            // Same as Playback, except the action group runs synchronously and is waited for.
            ActionContext playbackContext = ActionContext.FromActionState(actionState);
            MarkIntegrationEvent(Guid.NewGuid());
            RunActions(playbackContext, CancelToken, true);
        }

        public override void Cancel() {
            // Cancels the children before the integration itself.
            Actions.Cancel();
            base.Cancel();
        }

        #region public methods
        public void IncreaseTriggerCount(bool success) {
            // Once cancellation is requested, calls are ignored, so the counts stop changing.
            CancellationToken cancelToken = CancelToken;
            if (cancelToken.IsCancellationRequested) {
                return;
            }

            if (success) {
                Interlocked.Increment(ref _successTriggerCount);
            } else {
                Interlocked.Increment(ref _failedTriggerCount);
            }
        }

        public void ResetTriggerCount() {
            FailedTriggerCount = 0;
            SuccessTriggerCount = 0;
        }
        #endregion

        #region protected methods
        #region private methods
        internal override void InitializeObjectFields() {
            base.InitializeObjectFields();
            InitializeObjectFields_Integration();
        }

        /// <summary>
        /// The log fields hold lambdas that read Name and GUID when they are logged, so later
        /// renames appear in the logs; ConnectionGUID carries the integration's own GUID.
        /// </summary>
        private void InitializeObjectFields_Integration() {
            Actions.ParentGUID = GUID;
            Actions.Parent = this;
            Actions.SetLogField("IntegrationName", () => Name);
            Actions.SetLogField("IntegrationGUID", () => GUID.ToString());
            Actions.SetLogField("ConnectionGUID", () => GUID.ToString());

            LogFields["IntegrationName"] = (Func<string>)(() => Name);
            LogFields["IntegrationGUID"] = (Func<string>)(() => GUID.ToString());
            LogFields["ConnectionGUID"] = (Func<string>)(() => GUID.ToString());
        }

        /// <summary>
        /// Validates the integration's own settings first, then the whole action group.
        /// </summary>
        protected override void OnValidate() {
            base.OnValidate();

            Actions.Validate();
        }

        /// <summary>
        /// Both short overloads run synchronously with the integration's own cancel token.
        /// </summary>
        protected virtual void RunActions() {
            RunActions(null, CancelToken, true);
        }

        protected virtual void RunActions(ActionContext actionContext) {
            RunActions(actionContext, CancelToken, true);
        }

        protected virtual void RunActions(ActionContext actionContext, CancellationToken cancelToken, bool runSynchronously) {
            if (actionContext == null)
            {
                actionContext = new ActionContext();
            }

            // Only fills the name variables when they are absent, so a context prepared by Run or
            // rebuilt from a playback state keeps its values.
            if (!((VariableDictionary)actionContext.Variables).Contains("IntegrationName")) {
                actionContext.Variables["IntegrationName"] = Name;
                actionContext.Variables["IntegrationDescription"] = Description;
            }

            try {
                PerformanceCounters.SetValue(ActionSDKPerformanceCounters.ActionExecutions, 0);
                // Unless a GUID was fixed through the Guid overload, each event gets a new GUID in
                // the log fields.
                MarkIntegrationEvent();
                WriteEventMessage(actionContext, Properties.Resources.Msg_IntegrationEvent, DisplayName);

                //If synchronous we will initiate action run and wait until finish, otherwise "Fire and Forget" 
                if (runSynchronously) {
                    // Waits on the group's task after starting it; results are merged into the
                    // context only when the group ran to completion, so a failed or cancelled run
                    // leaves the context unchanged.
                    Actions.RunSynchronously(actionContext, false);
                    Actions.TplTask.Wait();
                    if (Actions.Status == IntegrationActionStatus.RanToCompletion) {
                        actionContext.MergeFrom(Actions.Result);
                    }
                } else {
                    ((IntegrationAction)Actions).Run(CancelToken, actionContext, false);
                    // The integration adopts the group's task only when it has none yet, so later
                    // events don't replace it.
                    if (TplTask == null) {
                        TplTask = Actions.TplTask;
                    }
                }
            } catch (Exception) {
            }
        }
        #endregion

        #region public methods
        protected internal override void CreatePerformanceCounters(string parentPath, StringBuilder log = null) {
            if (log != null) {
                log.Append($"--- Integration Begin: Name = {Name}\n");
            }
            // Child counters are created under parentPath plus "/" plus this GUID before the
            // integration's own counters under parentPath; the optional log wraps both between
            // begin and end lines.
            var thisActionPath = parentPath + "/" + GUID.ToString();
            Actions.CreatePerformanceCounters(thisActionPath, log);
            base.CreatePerformanceCounters(parentPath, log);

            if (log != null) {
                log.Append($"--- Integration End: Name = {Name}\n");
            }
        }

        protected internal override void RemovePerformanceCounters() {
            Actions.RemovePerformanceCounters();
            base.RemovePerformanceCounters();
        }

        protected internal override List<string> GetPerformanceCounterNames() {
            return base.GetPerformanceCounterNames();
        }

        public override void ResetPerformanceCounters() {
            Actions.ResetPerformanceCounters();
            base.ResetPerformanceCounters();
        }

        public override IntegrationAction Find(Guid actionGUID) {
            // The group is searched first, so a matching child is returned before the base lookup
            // is tried.
            IntegrationAction foundAction = Actions.Find(actionGUID);
            if (foundAction != null) {
                return foundAction;
            }

            return base.Find(actionGUID);
        }

        internal override void OnClonePrivateFields(IntegrationAction sourceAction) {
            Actions.OnClonePrivateFields(sourceAction);

            base.OnClonePrivateFields(sourceAction);
        }

        public override void SetLogField(string fieldName, Func<string> value) {
            // Each field is passed down to the group, then stored here, replacing any earlier
            // value under the same name.
            Actions.SetLogField(fieldName, value);
            LogFieldsDictionary[fieldName] = value;
        }

        #region variables
        public virtual List<VariableInfo> GetBuiltInVariableInfoList() {
            List<VariableInfo> builtinVarInfos = new List<VariableInfo>();
            builtinVarInfos.Add(new VariableInfo("IntegrationName", typeof(string), Name));
            builtinVarInfos.Add(new VariableInfo("IntegrationDescription", typeof(string), Description));
            // EventDate and EventTime are formatted from the clock at the time of the call;
            // LastErrorMessage has no value provider.
            builtinVarInfos.Add(new VariableInfo("EventDate", typeof(string), DateTime.Now.ToString("M/d/yyyy")));
            builtinVarInfos.Add(new VariableInfo("EventTime", typeof(string), DateTime.Now.ToString("H:mm:ss")));
            builtinVarInfos.Add(new VariableInfo("LastErrorMessage", typeof(string), (Func<object>)null));
            // Sorted by string CompareTo on the variable names, so callers get the five entries in
            // name order.
            builtinVarInfos.Sort((info1, info2) => info1.VariableName.CompareTo(info2.VariableName));
            return builtinVarInfos;
        }

        protected List<VariableInfo> GetBuiltInEventDataVariableInfoList(ContentDataType eventDataType) {
            List<VariableInfo> builtinVarInfos = new List<VariableInfo>();
            // InitialEventData is always listed; EventData is added only for Unstructured, XML and
            // BTXML content.
            builtinVarInfos.Add(new VariableInfo("InitialEventData", typeof(string), (Func<object>)null));

            switch (eventDataType) {
                case ContentDataType.Unstructured:
                case ContentDataType.XML:
                case ContentDataType.BTXML:
                    builtinVarInfos.Add(new VariableInfo("EventData", typeof(string), (Func<object>)null));
                    break;
            }

            return builtinVarInfos;
        }

        public virtual List<VariableInfo> GetCustomVariableInfoList() {
            List<VariableInfo> varInfos = new List<VariableInfo>();
            VariableDictionary variables = Variables as VariableDictionary;
            foreach (string variableName in variables.Dictionary.Keys) {
                Type variableValueType = null;
                // A null value leaves the type null instead of throwing on GetType.
                if (variables[variableName] != null) {
                    variableValueType = variables[variableName].GetType();
                }

                varInfos.Add(new VariableInfo(variableName, variableValueType, variables[variableName]));
            }

            // Sorting with NaturalStringComparer is skipped when there are fewer than two entries.
            if (varInfos.Count > 1) {
                NaturalStringComparer naturalComparer = new NaturalStringComparer();
                varInfos.Sort((info1, info2) => naturalComparer.Compare(info1.VariableName, info2.VariableName));
            }

            return varInfos;
        }

        public virtual Guid MarkIntegrationEvent() {
            // A fresh GUID made here is not stored, so two calls with no fixed GUID give two
            // different IDs. The string is captured once, so the log-field lambdas always return
            // this event's value.
            Guid eventGUID = _eventGUID == Guid.Empty ? Guid.NewGuid() : _eventGUID;
            string eventGUIDString = eventGUID.ToString();
            SetLogField("IntegrationEventGUID", () => eventGUIDString);
            Actions.SetLogField("IntegrationEventGUID", () => eventGUIDString);
            return eventGUID;
        }

        public virtual Guid MarkIntegrationEvent(Guid eventGUID) {
            // Storing the GUID makes later parameterless calls reuse it until another GUID is set.
            _eventGUID = eventGUID;
            string eventGUIDString = eventGUID.ToString();
            SetLogField("IntegrationEventGUID", () => eventGUIDString);
            Actions.SetLogField("IntegrationEventGUID", () => eventGUIDString);
            return _eventGUID;
        }
        #endregion variables
        #endregion
        #endregion
    }
}
