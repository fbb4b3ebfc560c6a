using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    /// <summary>
    /// Represents the object that is to be passed to the <see cref="IDispatcherService.Subscribe"/> method.
    /// </summary>        
    [DataContract()]
    public class SubscribeRequest
    {
        /// <summary>
        /// Gets or sets the name of the client that is subscribing.
        /// </summary>
        [DataMember()]
        public string ClientName { get; set; }


        /// <summary>
        /// Gets or sets the address of the client that is subscribing.
        /// </summary>
        [DataMember()]
        public string Address { get; set; }


        /// <summary>
        /// Gets or sets the collection of service sources to watch.
        /// </summary>
        [DataMember()]
        public List<string> ServiceSourcesToWatch { get; set; }
    }
}
