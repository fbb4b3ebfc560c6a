/*
 * Listens on an MSMQ queue and runs the integration's configured actions for each message it
 * receives. Validation checks that the MSMQ service is installed and running, then checks that the
 * queue path exists, creating the queue when allowed. OnRun substitutes any variables in the path,
 * revalidates it, opens the queue and hands it to ProcessTransmission. ProcessTransmission
 * receives one message at a time while KeepRunning holds, picks a formatter and passes the body to
 * ExecuteActions. ExecuteActions stores the event variables, parses the body and runs the actions;
 * receive errors become InvalidIntegrationActionException, except a missing queue when creation is
 * allowed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Messaging;
using System.Security.Principal;

using Seagull.Framework.DynamicCode;

using Seagull.BtSystem.Support;
using Seagull.Framework.Collections;
using Seagull.Integrations.Actions;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Integrations
{
    [Serializable]
    [XmlRoot(ElementName = "MessageQueueIntegration")]
    public class MessageQueueIntegration : Integration
    {
        /// <summary>
        /// Gives every serialized property the value its DefaultValue attribute declares, plus a
        /// default Name; the constructor calls it.
        /// </summary>
        public void InitializeProperties_MessageQueueIntegration()
        {
            Queue = "";
            QueueMessageFormat = QueueMessageFormat.XML;
            QueueMessageEncoding = ActionTextEncoding.UnicodeUTF8;
            Transactional = false;
            CreateIfNotExist = false;
            Name = Properties.Resources.DefaultValue_MessageQueueIntegration_Name;
            // TypeName is derived from Name, so Name must be assigned first.
            TypeName = MakeIntegrationTypeName(Name);
        }

        #region Properties

        /// <summary>
        /// May contain variables; a path with unresolved variables is skipped by OnValidate and
        /// only substituted and validated in OnRun.
        /// </summary>
        [DefaultValue("")]
        [XmlAttribute]
        public string Queue { get; set; }

        [XmlAttribute]
        [DefaultValue(QueueMessageFormat.XML)]
        public QueueMessageFormat QueueMessageFormat { get; set; }

        /// <summary>
        /// Only used when QueueMessageFormat is not XML, to decode the raw text body.
        /// </summary>
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        [XmlAttribute]
        public ActionTextEncoding QueueMessageEncoding { get; set; }

        /// <summary>
        /// Used when creating a queue, and as the receive mode if the opened queue's own
        /// Transactional value cannot be read.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool Transactional { get; set; }

        /// <summary>
        /// Consulted both during path validation and when the receive loop reports QueueNotFound.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool CreateIfNotExist { get; set; }

        #endregion

        #region Constructors

        public MessageQueueIntegration()
        {
            InitializeProperties_MessageQueueIntegration();
        }

        #endregion

        #region Overridden Methods

        [XmlIgnore]
        public override BtEdition MinimumRequiredEdition => BtEdition.Enterprise;

        /// <summary>
        /// Wraps any creation failure in InvalidIntegrationActionException carrying the display
        /// name, path and original error message.
        /// </summary>
        void CreateMessageQueue(string path, bool transactional, string displayName)
        {
            try
            {
                MSMQUtility.CreateMessageQueue(path, transactional);
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_CreateInexistentQueueFailed, displayName, path, ex.Message);
            }
        }

        /// <summary>
        /// Throws on a blank path, then checks existence, then either throws or creates the queue
        /// when it is known to be missing.
        /// </summary>
        void OnValidateQueuePath(string path, bool transactional, bool createIfNotExist, string displayName)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_PathNotDefined, displayName);

            // Stays null when the existence check itself fails, so the method then neither throws
            // nor creates; a bad queue surfaces later when it is opened or read.
            bool? queueExists = null;
            try
            {
                queueExists = MessageQueue.Exists(path);
            }
            catch (ArgumentException ex)
            {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_CannotCheckExistence_InvalidPath, displayName, path, ex.Message);
            }
            catch (InvalidOperationException)
            {
                // retry the existence check with the path converted to a queue path
                try
                {
                    // An InvalidOperationException from the first check leads to a second check on
                    // the converted path; if that also fails, queueExists stays null.
                    queueExists = MessageQueue.Exists(MSMQUtility.ConvertToQueuePath(path));
                }
                catch { }

            }
            catch { }

            // Only a definite "does not exist" acts here; an unknown result is let through.
            if (queueExists.HasValue && (queueExists == false))
            {
                if (!createIfNotExist) throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_InexistentQueue, displayName, path);
                CreateMessageQueue(path, transactional, displayName);
            }
        }

        /// <summary>
        /// Returns false without running actions when the body is not a string or cannot be parsed;
        /// otherwise returns the actions' success flag.
        /// </summary>
        bool ExecuteActions(ActionContext actionContext, MessageQueueIntegration properties, object receivedMessage)
        {
            if (!(receivedMessage is string))
            {
                WriteMessage(actionContext, ActionMessageLevel.Error, string.Format(Properties.Resources.Msg_MessageQueueIntegration_ReceivedObjNotString, properties.DisplayName));
                return false;
            }

            string inputStr = (string)receivedMessage;

            // The / and : in these custom formats are replaced by the current culture's date and
            // time separators, and DateTime.Now is read separately for each value.
            actionContext.Variables["EventDate"] = DateTime.Now.ToString("M/d/yyyy");
            actionContext.Variables["EventTime"] = DateTime.Now.ToString("H:mm:ss");
            actionContext.Variables["InitialEventData"] = inputStr ?? string.Empty;

            try
            {
                // Variables inside the body are substituted first, then the content is parsed into
                // variables under the EventData name; any exception from either step is reported
                // as a body not in the expected format.
                dynamic eventVar = actionContext.Variables;
                properties.ContentData.SaveToVariables(eventVar.Substitute(inputStr) ?? "", eventVar, "EventData");
            }
            catch (Exception ex)
            {
                WriteMessage(actionContext, ActionMessageLevel.Error, Properties.Resources.Msg_MessageQueueIntegration_QueueBodyNotInCorrectFormat, properties.ContentData.ContentDataType.ToUserString(), ex.Message);
                return false;
            }

            // Actions run only after the event variables are set, so they can refer to them.
            RunActions(actionContext);
            return Actions.RunSuccessfully;
        }

        /// <summary>
        /// Runs base validation, then the MSMQ install and running checks, each throwing on
        /// failure, before any queue path check.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();

            if (!MSMQUtility.IsServiceInstalled()) throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_MSMQ_NotInstalled, DisplayName);
            if (!MSMQUtility.IsServiceRunning()) throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_MSMQ_NotRunning, DisplayName);

            // Do not validate queue path if unresolved variables are present
            if (!DynamicConcurrentDictionary.HasUnresolvedVariables(Queue))
                OnValidateQueuePath(Queue, Transactional, CreateIfNotExist, DisplayName);
        }

        /// <summary>
        /// The opened queue's Transactional value overrides the configured one; if reading it
        /// throws, the configured value is kept.
        /// </summary>
        void ProcessTransmission(ActionContext actionContext, IntegrationAction actionProperties, MessageQueueIntegration messageQueueIntegrationProperties, MessageQueue transmissionQueue)
        {
            bool transactional = messageQueueIntegrationProperties.Transactional;
            try
            {
                transactional = transmissionQueue.Transactional;
            }
            catch { }

            // Asks for exclusive receive access on this queue object; a conflict with another
            // receiver is reported through the SharingViolation case below.
            transmissionQueue.DenySharedReceive = true;

            while (KeepRunning)
            {
                // Cancellation is checked once per iteration, and CancelToken is also passed to
                // the receive call.
                ThrowIfCanceled();

                Message transmittedMessage = null;

                try
                {
                    transmittedMessage = MSMQUtility.ReceiveMessageIfReadable(transmissionQueue, messageQueueIntegrationProperties.Queue, CancelToken, transactional);

                    // Each receive gets a new event id, marked before the null check, so an
                    // unreadable message is also marked.
                    MarkIntegrationEvent(Guid.NewGuid());

                    // A null result is treated as unreadable, and the error names the current
                    // Windows account.
                    if (transmittedMessage == null)
                        throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_NotReadable, messageQueueIntegrationProperties.DisplayName, messageQueueIntegrationProperties.Queue, WindowsIdentity.GetCurrent().Name);

                    if (messageQueueIntegrationProperties.QueueMessageFormat == QueueMessageFormat.XML) // XML
                        transmittedMessage.Formatter = new XmlMessageFormatter(new string[] { "System.String" });
                    else // Raw Text
                        transmittedMessage.Formatter = new PlainTextFormatter(messageQueueIntegrationProperties.QueueMessageEncoding.ToSystemTextEncoding());

                    bool success = false;
                    try
                    {
                        // Each message runs against actionContext.Clone() rather than the context
                        // passed into the loop.
                        success = ExecuteActions(actionContext.Clone(), messageQueueIntegrationProperties, transmittedMessage.Body);
                    }
                    catch
                    {
                         // Any exception from the actions is rethrown; only MessageQueueException
                         // is handled below, so any other kind ends the loop.
                         success = false;
                        throw;
                    }
                    finally
                    {
                        // The trigger count is updated whether the actions succeed, fail or throw.
                        IncreaseTriggerCount(success);
                    }
                }
                catch (MessageQueueException ex)
                {
                    // Every code ends the loop by throwing, except QueueNotFound when
                    // CreateIfNotExist is set.
                    switch (ex.MessageQueueErrorCode)
                    {
                        case MessageQueueErrorCode.IllegalFormatName:
                            throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_IllegalFormatName, messageQueueIntegrationProperties.DisplayName, messageQueueIntegrationProperties.Queue, ex.Message);

                        case MessageQueueErrorCode.IllegalQueuePathName:
                            throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_IllegalQueuePathName, messageQueueIntegrationProperties.DisplayName, messageQueueIntegrationProperties.Queue, ex.Message);

                        case MessageQueueErrorCode.QueueNotFound:
                            if (!messageQueueIntegrationProperties.CreateIfNotExist)
                                throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_QueueNotFound, messageQueueIntegrationProperties.DisplayName, messageQueueIntegrationProperties.Queue, ex.Message);
                            else
                                CreateMessageQueue(messageQueueIntegrationProperties.Queue, transactional, messageQueueIntegrationProperties.DisplayName);
                            // After creating the queue, the loop continues and the next receive
                            // uses the same MessageQueue object.
                            break;

                        case MessageQueueErrorCode.AccessDenied:
                            throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_AccessDenied, messageQueueIntegrationProperties.DisplayName, WindowsIdentity.GetCurrent().Name, messageQueueIntegrationProperties.Queue, ex.Message);

                        case MessageQueueErrorCode.SharingViolation:
                            throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_SharingViolation, messageQueueIntegrationProperties.DisplayName, messageQueueIntegrationProperties.Queue, ex.Message);

                        default:
                            throw new InvalidIntegrationActionException(Properties.Resources.Msg_MessageQueueIntegration_ReceiveMessageError, messageQueueIntegrationProperties.DisplayName, messageQueueIntegrationProperties.Queue, ex.Message);
                    }
                }
            }

        }
        /// <summary>
        /// Assumes actionProperties is a MessageQueueIntegration; the queue is disposed in finally
        /// even when the receive loop throws.
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            var mqProperties = actionProperties as MessageQueueIntegration;

            if (DynamicConcurrentDictionary.HasUnresolvedVariables(mqProperties.Queue))
            {
                // The substituted path replaces Queue on the properties object, and
                // ProcessTransmission reads that value for receiving, error messages and queue
                // creation.
                mqProperties.Queue = actionContext.Variables.Substitute(mqProperties.Queue);
                OnValidateQueuePath(mqProperties.Queue, mqProperties.Transactional, mqProperties.CreateIfNotExist, mqProperties.DisplayName);
            }

            var msgQueue = MSMQUtility.OpenMessageQueue(mqProperties.Queue);
            try
            {
                ProcessTransmission(actionContext, actionProperties, mqProperties, msgQueue);
            }
            finally
            {
                msgQueue?.Dispose();
            }

            // Reached only when the receive loop ends without throwing, for example when
            // KeepRunning becomes false.
            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// Merges the base variables with the event data variables for the current content type,
        /// then sorts them by name with string.CompareTo, which is culture-sensitive.
        /// </summary>
        public override List<VariableInfo> GetBuiltInVariableInfoList()
        {
            var list = base.GetBuiltInVariableInfoList();
            list.AddRange(GetBuiltInEventDataVariableInfoList(ContentData.ContentDataType));
            list.Sort((info1, info2) => info1.VariableName.CompareTo(info2.VariableName));
            return list;
        }

        #endregion
    }
}
