/*
 * Request for IIntegrationService.StartIntegration, identifying what to start by integration file,
 * integration and action GUIDs.
 */
using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    [DataContract]
    public class StartIntegrationRequest : IExtensibleDataObject
    {
        private ExtensionDataObject _extensionData;

        [DataMember]
        public Guid IntegrationFileGUID { get; set; }

        [DataMember]
        public Guid IntegrationGUID { get; set; }

        /// <summary>
        /// A Guid member that is not sent deserializes as Guid.Empty.
        /// </summary>
        [DataMember]
        public Guid ActionGUID { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }
    }
}
