using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a request object that is to be passed to the 
    /// <see cref="IManagementService.GetActionStatusPoint(IntegrationActionStatusPointRequest)"/> method.
    /// This request contains the GUID of the integration file and the GUID of the integration or
    /// action GUID.
    /// </summary>
    [DataContract()]
    public class IntegrationActionStatusPointRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Preserves members unknown to this version. An unset GUID arrives as Guid.Empty, so
        /// sending only one of IntegrationGUID and ActionGUID leaves the other empty.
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
        /// Gets or sets the GUID of the integration file that is to contain the integration
        /// for which status points are to returned.
        /// </summary>
        [DataMember()]
        public Guid IntegrationFileGUID { get; set; }

        /// <summary>
        /// Gets or sets the integration GUID. This information will be the GUID of an integration object for which
        /// a status point objects will be returned to the caller.
        /// </summary>
        [DataMember()]
        public Guid IntegrationGUID { get; set; }

        /// <summary>
        /// Gets or sets the integration <i>ActionGUID</i> property. This information will be the GUID of an action object for which
        /// a status point objects will be returned to the caller.
        /// </summary>
        [DataMember()]
        public Guid ActionGUID { get; set; }
    }
}
