namespace BarTender.Services.Integrations
{
    using System;
    using System.Web.Script.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// Encapsulates the results of running an integration action request.
    /// </summary>
    [Serializable]
    [XmlRoot("IntegrationActionResponse", Namespace = "")]
    public class IntegrationActionResponse : ActionGroupResponse
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public IntegrationActionResponse() { }

        #endregion Constructors
        
        /// <summary>
        /// Gets and sets the version of Integration Action Request that was understood by the service.
        /// </summary>
        [XmlAttribute]
        public string Version
        {
            // Version has no default, so a null value is omitted from the XML.
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the value indicating how the service processed the request in respect to a wait property.
        /// </summary>
        [XmlAttribute]
        public WaitStatus WaitStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the raw XML of the response.
        /// </summary>
        [XmlIgnore]
        [ScriptIgnore]
        public string XML
        {
            // XML holds the raw response text and is kept out of both XML and JSON output by
            // XmlIgnore and ScriptIgnore, so the text is never nested inside itself.
            get;
            set;
        }

        /// <summary>
        /// Returns a JSON string that represents the value of this instance.
        /// </summary>
        /// <returns>A JSON String</returns>
        public string ToJson()
        {
            // JavaScriptSerializer serializes the public properties, including inherited ones such
            // as ActionResponses, but leaves out XML.
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
            return jsonSerializer.Serialize(this);
        }
    }
}
