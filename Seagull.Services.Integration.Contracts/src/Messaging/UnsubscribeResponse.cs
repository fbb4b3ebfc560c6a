using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    /// <summary>
    /// Represents the object that is to be returned from the <see cref="IDispatcherService.Unsubscribe(UnsubscribeRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class UnsubscribeResponse
    {
        /// <summary>
        /// Gets or sets whether or not the operation was successful.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool Success { get; set; }
    }
}
