using System.Text;
using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    /// <summary>
    /// Represents the object that is to be passed to the <see cref="IDispatcherService.SendMessageToClient(SendMessageToClientRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class AutomationMessageHeaderContract
    {
        /// <summary>
        /// Gets or sets the message object.
        /// </summary>
        [DataMember()]
        public AutomationMessageContract Message { get; set; }


        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // An empty string, not null, is returned when no message is attached, so log and
            // display callers can append the result without checking.
            StringBuilder sb = new StringBuilder();

            // Guards against a header sent with no message body; without the check ToString would
            // throw on such a header.
            if (Message != null)
            {
                sb.Append(Message.ToString());
            }

            return sb.ToString();
        }
    }
}
