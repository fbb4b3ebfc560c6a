/*
 * An integration action that pauses for a configured number of milliseconds and wakes early when
 * cancellation is signaled. A new instance has a delay of -1, which OnValidate rejects, so a real
 * delay must be set. At run time it may increment a NumberOfActionsExecuted counter variable. It
 * then waits on the cancel token's wait handle, throws if canceled, logs the wait and hands the
 * context to the base run.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Seagull.Framework;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Actions
{
    [Serializable]
    [XmlRoot("DelayAction")]
    public class DelayAction : IntegrationAction
    {
        /// <summary>
        /// -1 marks the delay as not yet configured.
        /// </summary>
        public void InitializeProperties_DelayAction()
        {
            //Initialize the default values of parameters.
            DelayMilliseconds = -1;

            Name = Resources.DefaultValue_DelayAction_Name;

            TypeName = MakeActionTypeName(Name);
        }

        #region Properties

        [XmlAttribute]
        [DefaultValue(-1)]
        public int DelayMilliseconds { get; set; }

        #endregion

        #region Constructor

        public DelayAction()
        {
            //Initialize the default values of parameters.
            InitializeProperties_DelayAction();
        }
        #endregion

        #region Methods

        protected override void OnValidate()
        {
            //Validates integration action configuration at runtime using PrintSchedulerLauncher utility.
            base.OnValidate();

            // Zero passes and means no wait. Any negative value fails, including -1, which WaitOne
            // would treat as an infinite wait.
            if (DelayMilliseconds <= -1)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_DelayAction_InvalidDelayTime, DisplayName);
            }
        }


        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            // Settings are read from actionProperties, not from this instance.
            DelayAction actionParameters = actionProperties as DelayAction;

            // The counter is only updated if the variable already exists, so a value of 3 becomes
            // 4 and is logged.
            if (actionContext.Variables.Contains("NumberOfActionsExecuted"))
            {
                actionContext.Variables.NumberOfActionsExecuted = actionContext.Variables.NumberOfActionsExecuted + 1;

                WriteMessage(actionContext, ActionMessageLevel.Info, "NumberOfActionsExecuted: " + actionContext.Variables.NumberOfActionsExecuted.ToString());
            }

            // WaitOne returns early when the cancel handle is signaled. Its result is ignored, and
            // ThrowIfCanceled decides whether to stop.
            CancelToken.WaitHandle.WaitOne(actionParameters.DelayMilliseconds);

            //if received Cancel Signal, exception would be thrown
            ThrowIfCanceled();

            WriteMessage(actionContext, ActionMessageLevel.Info, Resources.DelayAction_WaitMessage, actionParameters.DisplayName, actionParameters.DelayMilliseconds);

            return base.OnRun(actionContext, actionProperties);
        }

        #endregion
    }
}
