using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    /// <summary>
    /// Represents the object that is to be passed to the <see cref="IDispatcherService.Ping(PingRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class PingRequest
    {
        /// <summary>
        /// Gets or sets a client subscription id that was provided as a response to the <see cref="IDispatcherService.Subscribe"/> method.
        /// Each time the <i>Ping</i> method is called, the client sends its subscription id. This allows the Service Integration Management 
        /// Server to track and manage the clients connections.
        /// </summary>  
        [DataMember()]
        public Guid SubscriptionID { get; set; }


        /// <summary>
        /// Gets or sets the address of the client that is sending the ping.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Address { get; set; }


        /// <summary>
        /// Gets or sets the name of the client sending the ping. Each client should have a unique name.  This name bust not exceed 128-characters in length.
        /// </summary>
        [DataMember()]
        public string ClientName { get; set; }


        /// <summary>
        /// Gets or sets the collection of service sources to watch. A value of <i>cast;null</i> represents all service sources. No value, therefore, 
        /// acts as a wild card (`*`).
        /// </summary>
        [DataMember()]
        public List<string> ServiceSourcesToWatch { get; set; }
    }
}
