/*
 * Fires its child actions a fixed number of times at a fixed interval; the defaults are one round
 * after one second. OnRun sleeps IntervalMilliseconds before each of IntervalCount rounds and runs
 * the actions on the same context. Every round is counted as a trigger, whether it succeeds or
 * not. An exception is counted and then ends the loop. Cancellation is checked only at the start
 * of each round.
 */
using System;
using System.Threading;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// TimeTriggerIntegration class
    /// </summary>
    [Serializable]
    [XmlRoot("TimeTriggerIntegration")]
    public class TimeTriggerIntegration : Integration
    {
        /// <summary>
        /// Method to initialize TimeTriggerIntegration's properties
        /// </summary>
        public void InitializeProperties_TimeTriggerIntegration()
        {
            this.IntervalMilliseconds = 1000;
            this.IntervalCount = 1;
            this.Name = Seagull.Integrations.Properties.Resources.DefaultValue_ScheduledEventIntegration_Name;
            this.TypeName = MakeIntegrationTypeName(Name);
        }

        #region Properties

        /// <summary>
        /// IntervalMilliseconds
        /// </summary>
        [XmlAttribute]
        public int IntervalMilliseconds { get; set; }

        /// <summary>
        /// IntervalCount
        /// </summary>
        [XmlAttribute]
        public int IntervalCount { get; set; }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public TimeTriggerIntegration()
            : base()
        {
            InitializeProperties_TimeTriggerIntegration();
        }

        /// <summary>
        /// OnRun
        /// 
        /// Run the integration
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionCopy)
        {
            TimeTriggerIntegration properties = actionCopy as TimeTriggerIntegration;

            WriteMessage(actionContext, ActionMessageLevel.Info, "Starting TimeTriggerIntegration Action...");

            // Uses the action copy's settings. With IntervalCount 3 and 1000 ms, the actions start
            // at about 1, 2 and 3 seconds, plus their own run time. A count of zero or less runs
            // nothing.
            for (int i = 1; i <= properties.IntervalCount; i++)
            {
                ThrowIfCanceled();

                // Thread.Sleep is not woken by cancellation, so a cancel request waits until the
                // sleep ends and the actions of that round have run.
                Thread.Sleep(properties.IntervalMilliseconds);

                bool okay = false;
                try
                {
                    RunActions(actionContext);
                    okay = Actions.RunSuccessfully;
                }
                catch
                {
                    okay = false;
                    // Rethrows so that a failure ends the loop, while finally still records the
                    // failed trigger.
                    throw;
                }
                finally
                {
                    IncreaseTriggerCount(okay);
                }
            }

            WriteMessage(actionContext, ActionMessageLevel.Info, "TimeTriggerIntegration Action Stopped.");
            // After the loop, the base OnRun supplies the returned context.
            return base.OnRun(actionContext, actionCopy);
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
    }
}
