/*
 * Configures an integration action that sends one text message to an MSMQ queue, with an optional
 * acknowledgement wait. Property defaults are set in one initializer, and the serialized values
 * are checked in OnValidate before any run. At run time, OnRun resolves variables in the queue
 * path, body and label. It then sends the message directly or waits for an acknowledgement, and
 * finally hands control to the base class. A queue path that still contains variables cannot be
 * checked until run time, so the path check is split between OnValidate and OnRun.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using Seagull.BtSystem.Support;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Represents a <see cref="SendMessageQueueAction"/> that sends a text message to a Microsoft Message Queue.
    /// </summary>
    [Serializable()]
    [XmlRoot("SendMessageQueueAction")]
    public class SendMessageQueueAction : IntegrationAction
    {
        /// <summary>
        /// Sets every property to the value named in its DefaultValue attribute, where it has one.
        /// For example, DeliveryCheckTimeoutMilliseconds is set to 2000 and both format and
        /// encoding match their attributes. Body has no such attribute and gets an empty DataTarget
        /// instead.
        /// </summary>
        public void InitializeProperties_SendMessageQueueAction()
        {
            Queue = string.Empty;
            this.QueueMessageFormat = Seagull.Integrations.Actions.QueueMessageFormat.XML;
            QueueMessageEncoding = ActionTextEncoding.UnicodeUTF8;
            Body = new DataTarget();
            Body.Value = string.Empty;
            Label = string.Empty;
            Transactional = false;
            Recoverable = false;
            DeliveryCheck = false;
            DeliveryCheckTimeoutMilliseconds = 2000;

            // Name is assigned first because TypeName is derived from it on the next line.
            Name = Properties.Resources.DefaultValue_SendMessageQueueAction_Name;
            TypeName = MakeActionTypeName(Name);
        }

        /// <summary>
        /// Path of message queue.
        /// </summary>
        [XmlAttribute()]
        [DefaultValue("")]
        public string Queue { get; set; }

        /// <summary>
        /// Content format of body communicated within message.
        /// </summary>
        [DefaultValue(Seagull.Integrations.Actions.QueueMessageFormat.XML)]
        [XmlAttribute()]
        public QueueMessageFormat QueueMessageFormat { get; set; }

        /// <summary>
        /// Character encoding to be used by communicated message with text content.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding QueueMessageEncoding { get; set; }

        /// <summary>
        /// Content of message.
        /// </summary>
        [XmlElement()]
        public DataTarget Body { get; set; }

        /// <summary>
        /// Label of message.
        /// </summary>
        [XmlElement()]
        [DefaultValue("")]
        public string Label { get; set; }


        /// <summary>
        /// Indicates whether the message should be sent within transaction. If false, the message is
        /// sent without utilization of transaction.
        /// </summary>
        [XmlAttribute()]
        [DefaultValue(false)]
        public bool Transactional { get; set; }

        /// <summary>
        /// Indicates whether the message should use most reliable delivery (persist every step along the way to protect against losses due to machine failure).
        /// </summary>
        [XmlAttribute()]
        [DefaultValue(false)]
        public bool Recoverable { get; set; }


        /// <summary>
        /// Determins whether the message should be acknowledged by the receiver.
        /// </summary>
        [XmlAttribute()]
        [DefaultValue(false)]
        public bool DeliveryCheck { get; set; }

        /// <summary>
        /// Time in milliseconds to wait for delivery acknowledge message. If this time expires, delivery failure
        /// is assumed. Default value is 2000.
        /// </summary>
        [XmlAttribute()]
        [DefaultValue(2000)]
        public int DeliveryCheckTimeoutMilliseconds { get; set; }

        #region SendMessageQueueAction Constructor

        public SendMessageQueueAction()
        {
            InitializeProperties_SendMessageQueueAction();
        }
        #endregion SendMessageQueueAction Constructor

        /// <summary>
        /// XmlIgnore keeps this fixed requirement out of the serialized action.
        /// </summary>
        [XmlIgnore()]
        public override BtEdition MinimumRequiredEdition { get { return BtEdition.Service; } }

        #region SendMessageQueueAction Methods

        /// <summary>
        /// The blank or whitespace check comes first, so an empty path is reported as undefined and
        /// MSMQUtility.IsWritable never sees it.
        /// </summary>
        private void OnValidateQueuePath(string queuePath, string displayName)
        {
            if (string.IsNullOrWhiteSpace(queuePath)) throw new InvalidIntegrationActionException(
                Properties.Resources.Msg_SendMessageQueueAction_PathNotDefined,
                displayName
                );
            if (!MSMQUtility.IsWritable(queuePath)) throw new InvalidIntegrationActionException(
                Properties.Resources.Msg_SendMessageQueueAction_CannotWrite,
                displayName,
                queuePath
                );
        }

        #region IntegrationAction Overrides

        /// <summary>
        /// Checks validity of the Integration.
        /// </summary>
        protected override void OnValidate()
        {
            // Base validation runs before any MSMQ-specific check, so its errors are reported
            // first.
            base.OnValidate();

            // Installation is checked before the running state, so a machine without MSMQ gets the
            // more specific "not installed" error.
            if (!MSMQUtility.IsServiceInstalled()) throw new InvalidIntegrationActionException(
                Properties.Resources.Msg_SendMessageQueueAction_MSMQ_NotInstalled,
                DisplayName
                );
            if (!MSMQUtility.IsServiceRunning()) throw new InvalidIntegrationActionException(
                Properties.Resources.Msg_SendMessageQueueAction_MSMQ_NotRunning,
                DisplayName
                );

            // A path that still contains variables can only be checked after substitution, so that
            // check moves to OnRun.
            if (!Seagull.Framework.Collections.DynamicConcurrentDictionary
                .HasUnresolvedVariables(Queue))
            {
                OnValidateQueuePath(Queue, DisplayName);
            }

            try
            {
                // The admin queue is needed only to receive acknowledgements, so it is created
                // only when DeliveryCheck is on. Any failure is rethrown with the original
                // exception message.
                if (DeliveryCheck) MSMQUtility.CreateAdminQueue();
            }
            catch (Exception exc)
            {
                throw new InvalidIntegrationActionException(
                    Properties.Resources.Msg_SendMessageQueueAction_FailedCreateAdminQueue,
                    DisplayName,
                    exc.Message
                    );
            }

            // The body must pass its own validation and must also produce text, because it is sent
            // as a string.
            Body.Validate();
            if (!Body.IsText)
                throw new InvalidIntegrationActionException(
                    Properties.Resources.Msg_SendMessageQueueAction_NotTextFormat,
                    DisplayName
                    );
        }

        protected override ActionContext OnRun(
            ActionContext actionContext,
            IntegrationAction actionProperties
            )
        {
            // The `as` cast leaves this variable null unless the run-time properties object is a
            // SendMessageQueueAction.
            SendMessageQueueAction integrationProperties = actionProperties as SendMessageQueueAction;

            if (Seagull.Framework.Collections.DynamicConcurrentDictionary
                .HasUnresolvedVariables(integrationProperties.Queue))
            {
                // The substituted path is written back into the properties object before it is
                // validated here. This is the check that OnValidate skipped because the path had
                // variables.
                integrationProperties.Queue = actionContext.Variables.Substitute(
                    integrationProperties.Queue
                    );

                OnValidateQueuePath(integrationProperties.Queue, integrationProperties.DisplayName);
            }

            // The body is resolved against the run's variables, and the cancel token allows that
            // resolution to be cancelled.
            string body = integrationProperties.Body.ToStringValue(
                actionContext.Variables,
                CancelToken
                );
            string label = actionContext.Variables.Substitute(integrationProperties.Label);

            // With DeliveryCheck on, a false result from the send is logged as an Error and does
            // not throw, so the run still continues to base.OnRun. For example, with a 2000 ms
            // timeout the log message reports the queue, 2000 and the body.
            if (integrationProperties.DeliveryCheck)
            {
                if (!MSMQUtility.SendAcknowledgingMessage(
                    integrationProperties.Queue,
                    integrationProperties.Transactional,
                    body, label,
                    integrationProperties.Recoverable,
                    integrationProperties.QueueMessageFormat,
                    integrationProperties.QueueMessageEncoding,
                    CancelToken,
                    integrationProperties.DeliveryCheckTimeoutMilliseconds
                    ))
                {
                    WriteMessage(
                        actionContext,
                        ActionMessageLevel.Error,
                        String.Format(
                            Properties.Resources.Msg_SendMessageQueueAction_MessageDeliveryFailed,
                            integrationProperties.Queue,
                            integrationProperties.DeliveryCheckTimeoutMilliseconds,
                            body
                            )
                        );
                }
            }
            else
            {
                // Without DeliveryCheck the message is sent without waiting, so neither the cancel
                // token nor the timeout is passed.
                MSMQUtility.SendMessage(
                     integrationProperties.Queue,
                     integrationProperties.Transactional,
                     body, label,
                     integrationProperties.Recoverable,
                     integrationProperties.QueueMessageFormat,
                     integrationProperties.QueueMessageEncoding
                     );
            }

            return base.OnRun(actionContext, actionProperties);
        }
        #endregion IntegrationAction Overrides

        #endregion SendMessageQueueAction Methods
    }
}
