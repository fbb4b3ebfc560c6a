/*
 * Schedules a deployment as a scheduled-event integration. Its DeploymentScheduleMethod setter
 * also sets the inherited ScheduleMethod, so choosing a deployment method picks the matching
 * recurrence. On run, it waits until the next time that GetNextSchedule computes from the action
 * copy, and the wait can be cancelled. It then runs the child actions once on a cloned context and
 * records success or failure in the trigger count. The day-of-week method skips the wait and runs
 * at once, and GetScheduledTime reports the current time for it.
 */
using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// DeploymentScheduleIntegration class
    /// </summary>
    [Serializable]
    [XmlRoot("DeploymentScheduleIntegration")]
    public class DeploymentScheduleIntegration : ScheduledEventIntegration
    {
        /// <summary>
        /// Backing field; assign through the property so that ScheduleMethod stays in step.
        /// </summary>
        private DeploymentScheduleMethod _deploymentScheduleMethod;

        /// <summary>
        /// Method to initialize DeploymentScheduleIntegration's properties
        /// </summary>
        public void InitializeProperties_DeploymentScheduleIntegration()
        {
            // Monthly schedules default to the first day of the month.
            DaysOfMonth = new int[] {1};

            this.Name = Seagull.Integrations.Properties.Resources.DefaultValue_DeploymentAction_Name;
            // TypeName is derived from Name, so it is set after Name.
            this.TypeName = MakeIntegrationTypeName(Name);
        }

        #region Properties

        /// <summary>
        /// ScheduledDeploymentGUID
        /// </summary>
        [XmlElement]
        public Guid ScheduledDeploymentGUID { get; set; }

        /// <summary>
        /// DeploymentFileGUID
        /// </summary>
        [XmlElement]
        public Guid DeploymentFileGUID { get; set; }

        /// <summary>
        /// DeploymentScheduleMethod
        /// </summary>
        [XmlElement]
        public DeploymentScheduleMethod DeploymentScheduleMethod
        {
            get { return _deploymentScheduleMethod; }
            set
            {
                _deploymentScheduleMethod = value;
                // Any value not listed in a case falls back to a daily schedule.
                switch (value)
                {
                    case DeploymentScheduleMethod.Immediately:
                        ScheduleMethod = ScheduleMethod.Immediately;
                        break;
                    case DeploymentScheduleMethod.OnSpecifiedDate:
                        ScheduleMethod = ScheduleMethod.OneTime;
                        break;
                    case DeploymentScheduleMethod.OnSpecifiedDayOfWeek:
                        ScheduleMethod = ScheduleMethod.Weekly;
                        break;
                    case DeploymentScheduleMethod.OnSpecifiedDayOfMonth:
                        ScheduleMethod = ScheduleMethod.Monthly;
                        break;
                    case DeploymentScheduleMethod.OnSpecifiedWeekDayOfMonth:
                        ScheduleMethod = ScheduleMethod.MonthlyDayOfWeek;
                        break;
                    default:
                        ScheduleMethod = ScheduleMethod.Daily;
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public DeploymentScheduleIntegration()
            : base()
        {
            // XmlSerializer calls this constructor first, so these defaults are overwritten by any
            // values found in the XML.
            InitializeProperties_DeploymentScheduleIntegration();
        }

        /// <summary>
        /// OnRun
        /// 
        /// Run the integration
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionCopy)
        {
            WriteMessage(actionContext, ActionMessageLevel.Info, "Starting DeploymentScheduleIntegration Action...");

            DeploymentScheduleIntegration properties = actionCopy as DeploymentScheduleIntegration;

            DateTime scheduleTime = DateTime.Now;

            ThrowIfCanceled();
            // The choice of whether to wait comes from this instance's method, not from the action
            // copy's.
            if (DeploymentScheduleMethod != DeploymentScheduleMethod.OnSpecifiedDayOfWeek)
            {
                // TriggerCount == 0 tells the schedule calculation whether this is the first
                // firing. For example, a next schedule 90 seconds ahead gives a 90-second wait,
                // while a time already past gives a negative span and no wait.
                TimeSpan timeToNextSchedule = GetNextSchedule(properties, scheduleTime, TriggerCount == 0).Subtract(DateTime.Now);

                if (timeToNextSchedule.TotalMilliseconds > 0)
                {
                    // Wait...
                    CancelToken.WaitHandle.WaitOne(timeToNextSchedule);
                }

                // WaitOne returns early when cancellation is signalled, so this check stops the
                // run before any action executes.
                ThrowIfCanceled();
            }

            // Child actions run on a clone of the context; the original context is the one
            // returned.
            ExecuteActions(actionContext.Clone(), actionCopy as DeploymentScheduleIntegration);
            scheduleTime = DateTime.Now;

            WriteMessage(actionContext, ActionMessageLevel.Info, "DeploymentScheduleIntegration Action Stopped.");
            return actionContext;
        }

        /// <summary>
        /// OnRunCanceled
        /// 
        /// Run when the integration is canceled.
        /// </summary>
        protected override void OnRunCanceled(ActionContext actionContext)
        {
            base.OnRunCanceled(actionContext);
        }

        /// <summary>
        /// Execute associated actions
        /// </summary>
        /// <param name="actionContext"></param>
        /// <param name="properties"></param>
        private void ExecuteActions(ActionContext actionContext, DeploymentScheduleIntegration properties)
        {
            bool okay = false;
            // Any exception from the actions is logged as a warning and not rethrown, so the
            // integration itself returns normally.
            try
            {
                RunActions(actionContext);
                // Success also depends on the actions' own RunSuccessfully flag, not only on the
                // absence of an exception.
                okay = Actions.RunSuccessfully;

            }
            catch (Exception)
            {
                okay = false;
                WriteMessage(actionContext, ActionMessageLevel.Warning, string.Format(Seagull.Integrations.Properties.Resources.Msg_ScheduledEventIntegration_StopRunningActions, this.Name));
            }
            finally
            {
                // Runs in finally, so every run adds to the trigger count, passing whether it
                // succeeded.
                IncreaseTriggerCount(okay);
            }
        }

        public DateTime GetScheduledTime()
        {
            // Day-of-week deployments skip the wait in OnRun, so their scheduled time is now.
            if (DeploymentScheduleMethod == DeploymentScheduleMethod.OnSpecifiedDayOfWeek)
                return DateTime.Now;

            // GetNextSchedule receives a clone, just as OnRun passes it the action copy, while
            // this instance's TriggerCount decides the first-run flag.
            var properties = this.Clone() as DeploymentScheduleIntegration;
            return GetNextSchedule(properties, DateTime.Now, TriggerCount == 0);
        }
    }
}
