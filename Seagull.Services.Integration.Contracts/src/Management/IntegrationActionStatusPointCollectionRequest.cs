using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Represents a request object that is to be passed to the 
    /// <see cref="IManagementService.GetActionStatusPointCollection(IntegrationActionStatusPointCollectionRequest)"/> 
    /// method. This request contains the GUID of the integration file and a <see cref="System.Collections.Generic.Dictionary"/> of
    /// GUID pairs that represent the parent and action GUIDs.
    /// </summary>
    [DataContract()]
    public class IntegrationActionStatusPointCollectionRequest : IExtensibleDataObject
    {
        /// <summary>
        /// Holds members unknown to this version. Since GUIDs is a dictionary, each parent GUID can
        /// appear only once, so one request cannot ask for two actions under the same parent.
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
        /// Gets or sets a collection of Parent and Action GUID pairs. This information will be the GUIDs
        /// of the integration objects for which status point objects will be returned to the caller.
        /// </summary>
        [DataMember()]
        public Dictionary<Guid, Guid> GUIDs { get; set; }
    }
}
