using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a response object that is to be returned from a call to the 
    /// <see cref="ILoaderService.RemoveIntegrationFile(RemoveIntegrationFileRequest)"/> method.
    /// This response contains an indicator as to whether or not an integration file was actually
    /// removed.
    /// </summary>
    [DataContract()]
    public class RemoveIntegrationFileResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Preserves unknown members across a round trip. DocumentRemoved defaults to false, so a
        /// sender that omits it reads as nothing removed.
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


        /// <summary>
        /// Gets or sets an indicator as to whether or not the integration file that was searched on
        /// was found.
        /// </summary>
        [DataMember()]
        public bool DocumentRemoved { get; set; }
    }
}
