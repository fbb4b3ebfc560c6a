using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a request object that is to be passed to the <see cref="ILoaderService.GetIntegrationFileCollection(IntegrationFileCollectionRequest)"/>
    /// method.
    /// </summary>
    [DataContract()]
    public class IntegrationFileCollectionRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Holds members sent by a newer sender that this contract does not declare, so they
        /// survive a read and re-send instead of being dropped. It stays null until the serializer
        /// fills it.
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
        /// Gets or sets whether to return the file contents in the response object.
        /// </summary>
        [DataMember()]
        public bool ReturnXmlContent { get; set; }
    }
}
