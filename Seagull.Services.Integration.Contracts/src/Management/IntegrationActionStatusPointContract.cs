using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a contract class that wraps a <see cref="IntegrationActionStatusPoint ">IntegrationActionStatusPoint</see> object.
    /// </summary>
    [DataContract()]
    public class IntegrationActionStatusPointContract
    {
        /// <summary>
        /// Gets or sets whether this object is a valid object whose properties should be read.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets the name of the integration object.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the GUID of the integration object.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid GUID { get; set; }

        /// <summary>
        /// Gets or sets the current status.
        /// </summary>
        [DataMember(IsRequired = true)]
        public IntegrationActionStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the error count since the start of the Integration. Resetting the service host will also
        /// cause this count to go back to zero.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int ErrorCountSinceStart { get; set; }

        /// <summary>
        /// Gets or sets the last error message that this Integration has encountered since its last start. This
        /// property will be <see cref="System.String">empty</see> if no errors have occurred.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string LastErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the event count that has fired since the Integration's last start.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int EventCountSinceStart { get; set; }
        
        /// <summary>
        /// Gets or sets the total time that the last integration event took to execute in milliseconds.
        /// </summary>
        [DataMember(IsRequired = true)]
        public long RunTimeMilliseconds { get; set; }


        /// <summary>
        /// Gets or sets the total time that the last integration event had to wait to execute in milliseconds.
        /// </summary>
        [DataMember(IsRequired = true)]
        public long WaitToRunMilliseconds { get; set; }


        /// <summary>
        /// Gets or sets the number of ticks that represent the date and time of when the last/current integration event was started.
        /// </summary>
        [DataMember(IsRequired = true)]
        public long StartDateTimeTicks { get; set; }


        /// <summary>
        /// Gets or sets the number of ticks that represent the UTC date and time of when the last/current integration event was started.
        /// </summary>
        [DataMember(IsRequired = true)]
        public long StartDateTimeUtcTicks { get; set; }


        /// <summary>
        /// Gets or sets the number of ticks that represent the date and time of when the last/current integration event was finished.
        /// </summary>
        [DataMember(IsRequired = true)]
        public long StopDateTimeTicks { get; set; }
        

        /// <summary>
        /// Gets or sets the number of ticks that represent the UTC date and time of when the last/current integration event was finished.
        /// </summary>
        [DataMember(IsRequired = true)]
        public long StopDateTimeUtcTicks { get; set; }

        
        /// <summary>
        /// Gets or sets the number of ticks that represent the date and time that the last integration event was executed.
        /// </summary>
        [DataMember(IsRequired = true)]
        public long LastExecutedEventDateTimeTicks { get; set; }


        /// <summary>
        /// Gets or sets the number of ticks that represent the UTC date and time that the last integration event was executed.
        /// </summary>
        [DataMember(IsRequired = true)]
        public long LastExecutedEventDateTimeUtcTicks { get; set; }
    }
}
