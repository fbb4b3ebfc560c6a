using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a response object that is to be returned from a call to the 
    /// <see cref="ILoaderService.AddIntegrationFile(AddIntegrationFileRequest)"/> method.
    /// This response contains an <see cref="IntegrationFileContract"/> object.
    /// </summary>
    [DataContract()]
    public class AddIntegrationFileResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps members this version does not declare when the response is relayed. Messages is
        /// never initialized here, so it may be null when nothing was sent; callers should check
        /// before iterating.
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
        /// Gets or sets the <see cref="DeployMethodContract"/> that was provided in the request object.
        /// </summary>
        [DataMember()]
        public DeployMethodContract DeployMethod { get; set; }


        /// <summary>
        /// Gets or sets the <see cref="IntegrationFileContract"/> that is the object representation of 
        /// the physical file on disk. This is the same object that was provided in the request.
        /// </summary>
        [DataMember()]
        public IntegrationFileContract IntegrationFile { get; set; }


        /// <summary>
        /// Gets or sets the source path on disk where the file resides. This could be the same
        /// value as that which was provided in the request.
        /// </summary>
        [DataMember()]
        public string SourcePath { get; set; }
        

        /// <summary>
        /// Gets or sets a list of messages that were generated during the call to <i>AddIntegrationFile</i>.
        /// </summary>
        [DataMember()]
        public List<string> Messages { get; set; }
    }
}
