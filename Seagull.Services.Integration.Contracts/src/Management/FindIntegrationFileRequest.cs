using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a request object that is to be passed to the <see cref="ILoaderService.FindIntegrationFile(FindIntegrationFileRequest)"/>
    /// method. This request contains the information necessary to find an <see cref="IntegrationFileContract"/>
    /// based on a name or GUID.
    /// </summary>
    [DataContract()]
    public class FindIntegrationFileRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Preserves members added by newer clients, so the search request keeps every field when
        /// forwarded. It stays null if the sender sent only known members.
        /// </summary>
        private ExtensionDataObject _extensionData = null;

        /// <summary>
        /// Gets the <see cref="System.Runtime.Serialization.ExtensionDataObject"/> for this instance.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            // Get and set must both stay public because the serializer uses them.
            get { return _extensionData; }
            set { _extensionData = value; }
        }


        /// <summary>
        /// Gets or sets the search method to use when searching for the integration file.
        /// </summary>
        [DataMember()]
        public IntegrationFileSearchMethod SearchMethod { get; set; }


        /// <summary>
        /// Gets or sets the GUID of the file to search on.
        /// </summary>
        [DataMember()]
        public Guid GUID { get; set; }


        /// <summary>
        /// Gets or sets the name of the file to search on.
        /// </summary>
        [DataMember()]
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets whether to return the file contents in the response object.
        /// </summary>
        [DataMember()]
        public bool ReturnXmlContent { get; set; }
    }
}
