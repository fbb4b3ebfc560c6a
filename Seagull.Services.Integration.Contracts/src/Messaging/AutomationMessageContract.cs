using System;
using System.Text;
using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    /// <summary>
    /// Represents the object that is to be passed to the <see cref="IDispatcherService.SendMessageToClient(SendMessageToClientRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class AutomationMessageContract
    {
        /// <summary>
        /// Gets or sets the message ID of the record that was written to the service database.
        /// </summary>
        [DataMember()]
        public long MessageID { get; set; }


        /// <summary>
        /// Gets or sets the message type. The message type indicates the type of message the Service Integration Framework is sending.
        /// </summary>
        [DataMember()]
        public int MessageType { get; set; }


        /// <summary>
        /// Gets or sets the instance GUID of the automation service.
        /// </summary>
        [DataMember()]
        public Guid InstanceID { get; set; }


        /// <summary>
        /// Gets or sets the number of ticks that represent the date and time that the current instance of the System.DateTime object was written to the event log.
        /// </summary>
        [DataMember()]
        public long MessageTimestampTicks { get; set; }


        /// <summary>
        /// Gets or sets the message timestamp.
        /// </summary>
        [DataMember()]
        public DateTime MessageTimestamp { get; set; }


        /// <summary>
        /// Gets or sets the event number. This is usually a number used in the development of the Service Integration Framework that is intended 
        /// to reflect detailed or helpful information pertaining to troubleshooting problems with the Service Integration Framework.
        /// </summary>
        [DataMember()]
        public int MessageNumber { get; set; }


        /// <summary>
        /// Gets or sets the severity level of the event.
        /// </summary>
        [DataMember()]
        public AutomationMessageSeverityLevelContract SeverityLevel { get; set; }
        
        
        /// <summary>
        /// Gets or sets the message about the event.
        /// </summary>
        [DataMember()]
        public string Message { get; set; }


        /// <summary>
        /// Gets or sets the name of the user under which the Service Integration Framework was running when the event occurred.
        /// </summary>
        [DataMember()]
        public string User { get; set; }


        /// <summary>
        /// Gets or sets the name of the computer upon which the message resides.
        /// </summary>
        [DataMember()]
        public string MachineName { get; set; }


        /// <summary>
        /// Gets or sets the name of the process or source that generated the message.
        /// </summary>
        [DataMember()]
        public string Source { get; set; }


        /// <summary>
        /// Gets or sets the name of a service source.
        /// </summary>
        [DataMember()]
        public string ServiceSource { get; set; }
        

        /// <summary>
        /// Gets or sets the name of an instance of a given service source.
        /// </summary>
        [DataMember()]
        public string ServiceInstanceName { get; set; }


        /// <summary>
        /// Gets or sets the current state of the integration.
        /// </summary>
        [DataMember()]
        public string IntegrationActionState { get; set; }


        /// <summary>
        /// Gets or sets the ID of the action that generated the messages.
        /// </summary>
        [DataMember()]
        public long ActionMessageID { get; set; }


        /// <summary>
        /// Gets or sets the GUID of the action that generated the messages.
        /// </summary>
        [DataMember()]
        public Guid ActionGUID { get; set; }


        /// <summary>
        /// Gets or sets the GUID of the parent action that "contains" the action defined in this message header.
        /// </summary>
        [DataMember()]
        public Guid ParentGUID { get; set; }


        /// <summary>
        /// Gets or sets the GUID of the integration that generated the messages.
        /// </summary>
        [DataMember()]
        public Guid IntegrationGUID { get; set; }


        /// <summary>
        /// Gets or sets the GUID of the connection that is in use by the action that generated the message.
        /// </summary>
        [DataMember()]
        public Guid ConnectionGUID { get; set; }


        /// <summary>
        /// Gets or sets the GUID of the integration event that was being executed when the message was generated.
        /// </summary>
        [DataMember()]
        public Guid IntegrationEventGUID { get; set; }


        /// <summary>
        /// Gets or sets the GUID of the <i>IntegrationFile</i> that contains the action that generated the message.
        /// </summary>
        [DataMember()]
        public Guid IntegrationFileGUID { get; set; }


        /// <summary>
        /// Gets or sets the name of the action that generated the message.
        /// </summary>
        [DataMember()]
        public string ActionName { get; set; }


        /// <summary>
        /// Gets or sets the name of the integration that generated the message.
        /// </summary>
        [DataMember()]
        public string IntegrationName { get; set; }


        /// <summary>
        /// Gets or sets the name of the integration file that contains the integration that generated the message.
        /// </summary>
        [DataMember()]
        public string IntegrationFileName { get; set; }


        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Builds one labelled line per field, using plain \n rather than Environment.NewLine,
            // so the output is the same on every machine.
            StringBuilder sb = new StringBuilder();

            // The leading and trailing blank lines keep each message apart when several are
            // written one after another in a log.
            sb.Append("\n");
            // Null string fields format as empty text, so no null check is needed for them.
            sb.AppendFormat("Message: {0}\n", Message);
            sb.AppendFormat("MessageType: {0}\n", MessageType);
            // Value-type fields never throw on ToString; Guid fields print Guid.Empty as all zeros
            // when unset.
            sb.AppendFormat("MessageID: {0}\n", MessageID.ToString());
            sb.AppendFormat("InstanceID: {0}\n", InstanceID.ToString());
            sb.AppendFormat("MessageTimestampTicks: {0}\n", MessageTimestampTicks.ToString());
            // Uses the current culture's date format, so the same message can read differently on
            // different machines. MessageTimestampTicks above is the culture-neutral value.
            sb.AppendFormat("MessageTimestamp: {0}\n", MessageTimestamp.ToString());
            sb.AppendFormat("MessageNumber: {0}\n", MessageNumber.ToString());
            // An enum prints its member name, or the bare number when the value has no named
            // member.
            sb.AppendFormat("SeverityLevel: {0}\n", SeverityLevel.ToString());
            sb.AppendFormat("User: {0}\n", User);
            sb.AppendFormat("MachineName: {0}\n", MachineName);
            sb.AppendFormat("Source: {0}\n", Source);
            sb.AppendFormat("IntegrationName: {0}\n", IntegrationName);
            sb.AppendFormat("IntegrationFileName: {0}\n", IntegrationFileName);
            sb.AppendFormat("ActionName: {0}\n", ActionName);
            // This field order is not the declaration order; anything that parses this text
            // depends on the order as written here.
            sb.AppendFormat("ActionMessageID: {0}\n", ActionMessageID.ToString());
            sb.AppendFormat("ActionGUID: {0}\n", ActionGUID.ToString());
            sb.AppendFormat("ParentGUID: {0}\n", ParentGUID.ToString());
            sb.AppendFormat("IntegrationGUID: {0}\n", IntegrationGUID.ToString());
            sb.AppendFormat("ConnectionGUID: {0}\n", ConnectionGUID.ToString());
            sb.AppendFormat("IntegrationEventGUID: {0}\n", IntegrationEventGUID.ToString());
            sb.AppendFormat("IntegrationFileGUID: {0}\n", IntegrationFileGUID.ToString());
            sb.AppendFormat("ServiceSource: {0}\n", ServiceSource);
            sb.AppendFormat("ServiceInstanceName: {0}\n", ServiceInstanceName);
            // IntegrationActionState can hold a long state string, so it comes last to keep the
            // shorter fields together above it.
            sb.AppendFormat("IntegrationActionState: {0}\n", IntegrationActionState);
            sb.Append("\n");

            // Always returns a non-empty string, because the blank lines and labels are written
            // even when every field is null or default.
            return sb.ToString();
        }
    }
}
