using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a response object that is to be returned from a call to the 
    /// <see cref="ILoaderService.FindIntegrationFile(FindIntegrationFileRequest)"/> method.
    /// This response contains an <see cref="IntegrationFileContract"/> if one was found. It also contains
    /// an indicator as to whether or not one was found.
    /// </summary>
    [DataContract()]
    public class FindIntegrationFileResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Preserves unknown members from a newer service. Callers should check Found rather than
        /// relying only on IntegrationFile being non-null.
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
        /// Gets or sets the IntegrationFileContract if one was found; otherwise, <i>null</i> is returned.
        /// </summary>
        [DataMember()]
        public IntegrationFileContract IntegrationFile { get; set; }


        /// <summary>
        /// Gets or sets an indicator as to whether or not an integration file was found.
        /// </summary>
        [DataMember()]
        public bool Found { get; set; }
    }
}
