/*
 * Entity Framework row type for the IntegrationMessages table, keyed on MessageID. Each row holds
 * one log message: when it was written and how severe it was, which user, machine and service
 * instance produced it, and the GUIDs and names of the integration, action, connection, event and
 * file it relates to.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.Win32;

namespace Seagull.Services.Integration.Server.Logging.Data
{
    [Table("IntegrationMessages")]
    public class MessageEntity
    {
        [Key]
        public long MessageID { get; set; }

        public Guid InstanceID { get; set; }

        /// <summary>
        /// The timestamp is stored twice, as a tick count and as a DateTime, in two separate
        /// columns that this class does not keep in sync.
        /// </summary>
        public long MessageTimestampTicks { get; set; }

        public DateTime MessageTimestamp { get; set; }

        public int MessageNumber { get; set; }

        public string Severity { get; set; }

        public string Message { get; set; }

        public string User { get; set; }

        public string MachineName { get; set; }

        public string Source { get; set; }

        public string ServiceSource { get; set; }

        public string ServiceInstanceName { get; set; }

        public int MessageType { get; set; }

        public string IntegrationActionState { get; set; }

        /// <summary>
        /// Guid properties are non-nullable, so a message with no related action, integration or
        /// file is stored with Guid.Empty in those columns.
        /// </summary>
        public Guid ActionGUID { get; set; }

        public Guid ParentGUID { get; set; }

        public Guid IntegrationGUID { get; set; }

        public Guid ConnectionGUID { get; set; }

        public Guid IntegrationEventGUID { get; set; }

        public Guid IntegrationFileGUID { get; set; }

        public string ActionName { get; set; }

        public string IntegrationName { get; set; }

        public string IntegrationFileName { get; set; }
    }
}
