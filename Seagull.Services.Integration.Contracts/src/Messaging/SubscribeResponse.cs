using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    /// <summary>
    /// Represents the object that is to be returned from the <see cref="IDispatcherService.Subscribe"/> method.
    /// </summary>        
    [DataContract()]
    public class SubscribeResponse
    {
        /// <summary>
        /// Gets or sets a client subscription id that was provided as a response to the <see cref="IDispatcherService.Subscribe"/> method.
        /// The subscription id is required for any subsequent calls to <see cref="IDispatcherService.Ping"/> and <see cref="IDispatcherService.Unsubscribe"/>.
        /// </summary>  
        [DataMember()]
        public Guid SubscriptionID { get; set; }
    }
}
