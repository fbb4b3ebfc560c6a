/*
 * Carries one automation message on the client side: a flat copy of a received message header's
 * fields, plus identifiers of the integration, file, connection, event and action it concerns.
 */
using System;
using Seagull.Framework;

namespace Seagull.Services.Integration.Client.Messaging
{
    public class AutomationMessage
    {
        public int MessageType { get; set; }
        public long MessageTimestampTicks { get; set; }

        /// <summary>
        /// View over MessageTimestampTicks: setting stores only the Ticks, so the DateTime's Kind
        /// is dropped and reading it back yields an unspecified Kind.
        /// </summary>
        public DateTime MessageTimestamp
        {
            get { return new DateTime(MessageTimestampTicks); }
            set { MessageTimestampTicks = value.Ticks; }
        }

        public AutomationMessageSeverityLevel SeverityLevel { get; set; }
        public string MachineName { get; set; }
        public int MessageNumber { get; set; }
        public Guid ParentGUID { get; set; }
        public string Source { get; set; }
        public Guid ActionGUID { get; set; }
        public string ActionName { get; set; }
        public string Message { get; set; }
        public Guid IntegrationGUID { get; set; }
        public Guid IntegrationFileGUID { get; set; }
        public Guid ConnectionGUID { get; set; }
        public Guid IntegrationEventGUID { get; set; }
        public string IntegrationName { get; set; }
        public string IntegrationFileName { get; set; }
        public string User { get; set; }
        public string ServiceSource { get; set; }
        public string ServiceInstanceName { get; set; }
        public string IntegrationActionState { get; set; }
    }
}
