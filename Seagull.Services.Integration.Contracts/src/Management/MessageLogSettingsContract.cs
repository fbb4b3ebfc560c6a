/*
 * Message log settings: whether the log is circular, and the record age beyond which records are
 * removed.
 */
using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    [DataContract]
    public class MessageLogSettingsContract
    {
        [DataMember]
        public bool CircularLogEnabled { get; set; }

        [DataMember]
        public TimeSpan RemoveLogRecordsOlderThan { get; set; }
    }
}
