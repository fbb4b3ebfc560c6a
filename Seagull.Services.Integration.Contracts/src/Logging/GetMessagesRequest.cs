using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Logging
{
    /// <summary>
    /// Represents the object that is to be passed to the <see cref="IMessageLoggingService.GetMessages(GetMessagesRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class GetMessagesRequest
    {
        /// <summary>
        /// Gets or sets the maximum number of records to retrieve. Do not use this property if you would like to retrieve all 
        /// records.
        /// </summary>
        [DataMember(IsRequired = false)]
        public int RecordsToRetrieve { get; set; }

        /// <summary>
        /// Gets or sets the ID of the message to begin reading from the service log. Use the <see cref="GetMessagesResponse.LastMessageID"/> from
        /// a call to the <see cref="IMessageLoggingService.GetMessages(GetMessagesRequest)"/> method to continue reading the service log.
        /// </summary>
        [DataMember(IsRequired = false)]
        public long StartMessageID { get; set; }


        /// <summary>
        /// Gets or sets the collection of <i>ServiceSourceInstance</i> that should be included. A <i>Null</i> value or empty collection 
        /// implies that all <i>ServiceSourceInstance</i> items should be retrieved. Providing a non-null collection containing one or more
        /// <i>ServiceSourceInstance</i> items implies that only these <i>ServiceSourceInstance</i> should be returned.
        /// </summary>
        [DataMember(IsRequired = false)]
        public List<string> ServiceSourcesToLoad { get; set; }
    }
}
