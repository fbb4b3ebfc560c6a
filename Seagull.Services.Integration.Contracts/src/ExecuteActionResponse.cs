using System;
using System.Linq;
using System.Runtime.Serialization;


namespace Seagull.Services.Integration.Contracts
{
    /// <summary>
    /// Represents a response object resulting from a call to the 
    /// <see cref="IManagementService.ExecuteAction(ExecuteActionRequest)"/> method.
    /// </summary>
    [DataContract()]
    public class ExecuteActionResponse : IExtensibleDataObject
    {
        /// <summary>
        /// Preserves members this version does not declare, so a newer service's extra result
        /// fields survive relaying. It is null until deserialization sets it.
        /// </summary>
        private ExtensionDataObject extensionDataObjectValue = null;

        /// <summary>
        /// Gets the <see cref="System.Runtime.Serialization.ExtensionDataObject"/> for this instance.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            // Exposed for the serializer; Status defaults to 0, so a response that omits it reads
            // as success.
            get { return extensionDataObjectValue; }
            set { extensionDataObjectValue = value; }
        }

        /// <summary>
        /// Gets or sets the exit code status pof the action that has completed executing. A value of 0 (zero) indicates success, a non-zero value
        /// indicates a non-zero exit.
        /// </summary>
        [DataMember()]
        public Int32 Status { get; set; }


        /// <summary>
        /// Gets or sets the last error message that occurred.
        /// </summary>
        [DataMember()]
        public string LastErrorMessage { get; set; }


        /// <summary>
        /// Gets or sets the output XML. If the integration action has set the <c cref="IntegrationActionContext.ReturnXml"/>
        /// property, then every time an integration event fires, the integreation action will relay the return XML to the
        /// Management Service. If the request that initiated the integration action, that has just completed executing, has a callback
        /// Uri, then the return XML will be posted as XML to the callback Uri by the invoking integration action.
        /// </summary>
        [DataMember()]
        public string ResultXml { get; set; }


        /// <summary>
        /// Gets or sets the WaitForIdle status.
        /// </summary>
        [DataMember()]
        public Int32 WaitStatus { get; set; }
    }
}
