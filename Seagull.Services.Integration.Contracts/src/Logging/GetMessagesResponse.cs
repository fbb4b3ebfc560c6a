using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Seagull.Services.Integration.Contracts.Messaging;

namespace Seagull.Services.Integration.Contracts.Logging
{
    /// <summary>
    /// Represents the object that is returned from the <see cref="IMessageLoggingService.GetMessages(GetMessagesRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class GetMessagesResponse
    {        
        /// <summary>
        /// Gets or sets a collection of <see cref="AutomationMessageHeaderContract"/> objects that contain the service log messages.
        /// </summary>                
        [DataMember()]
        public IList<AutomationMessageHeaderContract> Messages { get; set; }


        /// <summary>
        /// Gets or sets the last message ID. If multiple calls to <see cref="IMessageLoggingService.GetMessages(GetMessagesRequest)"/>
        /// are made, it is necessary to provide this value during each call.
        /// </summary>
        [DataMember()]
        public long LastMessageID { get; set; }


        /// <summary>
        /// Gets or sets the total number of read messages. Usually this value is returned to the caller as a confirmation message in conjunction with a call to 
        /// <see cref="IMessageLoggingService.ClearMessageLog(Int64)"/> message.
        /// </summary>
        [DataMember()]
        public long TotalRetrievedMessages { get; set; }
    }
}
