using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a response object that is to be returned from a call to the 
    /// <see cref="IManagementService.StartIntegration(StartIntegrationRequest)"/> method.
    /// </summary>
    [DataContract()]
    public class StartIntegrationResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Holds members a newer service may add to this otherwise empty response, so they are not
        /// lost when it is re-sent. It is null until the serializer sets it.
        /// </summary>
        private ExtensionDataObject _extensionData = null;

        /// <summary>
        /// Gets the <see cref="System.Runtime.Serialization.ExtensionDataObject"/> for this instance.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }
    }
}
