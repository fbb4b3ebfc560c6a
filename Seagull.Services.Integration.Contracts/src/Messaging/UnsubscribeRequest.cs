using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    /// <summary>
    /// Represents the object that is to be passed to the <see cref="IDispatcherService.Unsubscribe(UnsubscribeRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class UnsubscribeRequest
    {
        /// <summary>
        /// Gets or sets a client subscription id that was provided as a response to the <see cref="IDispatcherService.Subscribe"/> method.
        /// </summary>  
        [DataMember(IsRequired = true)]
        public Guid SubscriptionID { get; set; }


        /// <summary>
        /// Gets or sets the name of the client that is being unsubscribed.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string ClientName { get; set; }
    }
}
