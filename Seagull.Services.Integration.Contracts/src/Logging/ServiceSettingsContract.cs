using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Logging
{
    /// <summary>
    /// Contains all the configurable service settings for the logging service.
    /// </summary>        
    [DataContract()]
    public class ServiceSettingsContract
    {
        /// <summary>
        /// Gets or sets whether the message log should be emptied at a regular interval based on the value for the <see cref="MessageLogRemoveRecordsOlderThan"/>
        /// attribute.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool? MessageLogCircularLogEnabled { get; set; }


        /// <summary>
        /// Gets or sets the time delta that is used to determine when to remove all read messages from the dispatch queue.
        /// </summary>
        [DataMember(IsRequired = false)]
        public TimeSpan MessageLogRemoveRecordsOlderThan { get; set; }
    }
}
