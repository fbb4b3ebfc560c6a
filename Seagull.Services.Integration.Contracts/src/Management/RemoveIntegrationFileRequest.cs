using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a request object that is to be passed to the 
    /// <see cref="ILoaderService.RemoveIntegrationFile(RemoveIntegrationFileRequest)"/> 
    /// method. This request contains the information necessary to find an <see cref="IntegrationFileContract"/>
    /// based on a GUID and remove that integration file.
    /// </summary>
    [DataContract()]
    public class RemoveIntegrationFileRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps unknown members from a newer sender through a round trip. It is null when nothing
        /// extra was received, and the GUID alone still identifies the file to remove.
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
        /// Gets or sets the GUID of the integration file interested in removing.
        /// </summary>
        [DataMember()]
        public Guid GUID { get; set; }
    }
}
