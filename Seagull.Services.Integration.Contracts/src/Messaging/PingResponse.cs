using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Messaging
{
    /// <summary>
    /// Represents the object that is to be returned from the <see cref="IDispatcherService.Ping(PingRequest)"/> method.
    /// </summary>        
    [DataContract()]
    public class PingResponse
    {
    }
}
