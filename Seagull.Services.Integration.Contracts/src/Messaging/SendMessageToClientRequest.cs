using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    /// <summary>
    /// Represents the object that is to be passed to the <see cref="IDispatcherService.SendMessageToClient(SendMessageToClientRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class SendMessageToClientRequest
    {
        /// <summary>
        /// Gets or sets the message object.
        /// </summary>
        [DataMember()]
        public AutomationMessageHeaderContract Message { get; set; }
    }
}
