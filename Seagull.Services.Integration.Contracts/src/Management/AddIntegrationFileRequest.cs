using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a request object that is to be passed to the 
    /// <see cref="ILoaderService.AddIntegrationFile(AddIntegrationFileRequest)"/> 
    /// method. This request contains the information necessary to load an integration file
    /// or an integration file's contents that is to be uploaded to the Seagull Automation Service.
    /// </summary>
    [DataContract()]
    public class AddIntegrationFileRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps unknown members from a newer client when the upload request is forwarded. Both
        /// ContentXml and ContentBytes may be sent; this contract does not state which one wins.
        /// </summary>
        private ExtensionDataObject _extensionData = null;

        /// <summary>
        /// Gets the <see cref="System.Runtime.Serialization.ExtensionDataObject"/> for this instance.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            // Must keep a public setter, because the serializer assigns it during deserialization.
            get { return _extensionData; }
            set { _extensionData = value; }
        }

        /// <summary>
        /// Gets or sets the XML string that represents the uploaded Integration File.
        /// </summary>
        [DataMember()]
        public string ContentXml { get; set; }


        /// <summary>
        /// Gets or sets the path on disk where the physical file resides loaded from. This optionsl property allows the
        /// Management Service to have a path to the original file on disk (at the time of upload).
        /// </summary>
        [DataMember()]
        public string SourcePath { get; set; }


        /// <summary>
        /// Gets or sets to treat this file as a test integration file (i.e., don't remove any objects upon overwrite).
        /// </summary>
        [DataMember()]
        public bool IsTestInstance { get; set; }


        /// <summary>
        /// Gets or sets whether to overwrite an existing integration file. If an integration file does not exist, this property is ignored.
        /// </summary>
        [DataMember()]
        public bool Overwrite { get; set; }


        /// <summary>
        /// Gets or sets the file content bytes.
        /// </summary>
        [DataMember()]
        public byte[] ContentBytes { get; set; }
    }
}
