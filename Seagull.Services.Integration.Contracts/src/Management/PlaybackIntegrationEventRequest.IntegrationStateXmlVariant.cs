/*
 * Request for IIntegrationService.PlaybackIntegrationEvent, identifying an integration by file and
 * integration GUIDs and supplying its state.
 */
using System;
using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    [DataContract]
    public class PlaybackIntegrationEventRequest : IExtensibleDataObject
    {
        private ExtensionDataObject _extensionData;

        [DataMember]
        public Guid IntegrationFileGUID { get; set; }

        [DataMember]
        public Guid IntegrationGUID { get; set; }

        /// <summary>
        /// Unlike PlaybackActionEventRequest, this carries no action GUID, only integration state
        /// XML.
        /// </summary>
        [DataMember]
        public string IntegrationStateXml { get; set; }

        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }
    }
}
