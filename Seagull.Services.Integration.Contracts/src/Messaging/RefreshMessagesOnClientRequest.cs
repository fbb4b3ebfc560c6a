using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    /// <summary>
    /// Represents the object that is to be passed to the <see cref="IDispatcherService.RefreshMessagesOnClient(RefreshMessagesOnClientRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class RefreshMessagesOnClientRequest
    {
        /// <summary>
        /// Gets or sets the message object.
        /// </summary>
        [DataMember()]
        public AutomationMessageHeaderContract Message { get; set; }
    }
}
