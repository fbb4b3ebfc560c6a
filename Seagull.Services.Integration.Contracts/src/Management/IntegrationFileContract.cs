using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents an object that represents an integration file on the Service Integration 
    /// Management Server containing the following:
    /// <list type="bullet">
    /// <item><description><see cref="IntegrationFileContract.Name"/></description></item>
    /// <item><description><see cref="IntegrationFileContract.Description"/></description></item>
    /// <item><description><see cref="IntegrationFileContract.GUID"/></description></item>
    /// <item><description><see cref="IntegrationFileContract.Checksum"/></description></item>
    /// <item><description><see cref="IntegrationFileContract.IsInteractive"/></description></item>
    /// </list>
    /// </summary>        
    [DataContract()]
    public class IntegrationFileContract
    {
        /// <summary>
        /// Gets or sets the name for the integration file.
        /// </summary>        
        [DataMember()]
        public string Name { get; set; }


        /// <summary>
        /// Gets or sets the description for the integration file.
        /// </summary>        
        [DataMember()]
        public string Description { get; set; }


        /// <summary>
        /// Gets or sets the path on disk where the integration file was loaded from.
        /// </summary>        
        [DataMember()]
        public string SourcePath { get; set; }


        /// <summary>
        /// Gets or sets the GUID for the integration file.
        /// </summary>        
        [DataMember()]
        public Guid GUID { get; set; }


        /// <summary>
        /// Gets or sets the checksum of the integration file (MD5).
        /// </summary>        
        [DataMember()]
        public string Checksum { get; set; }

        
        /// <summary>
        /// Gets or sets whether the integration file is interactive. If so, then the file 
        /// is not executed interactively and cannot be stopped.
        /// </summary>        
        [DataMember()]
        public bool IsInteractive { get; set; }


        /// <summary>
        /// A <i>string</i> token that represents an optional XML snippet. This is a <i>string</i> token
        /// that accommodates a localized XML fragment. For example, the XML could contain more information that that provided
        /// in the concrete network contract thus providing the MBSA with more content to make a decision. This helps to
        /// overcome the refenetial restriction of WSDL that requires concrete class types.
        /// </summary>
        [DataMember()]
        public string ContextXml { get; set; }
    }
}
