namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using BarTender.Services.Integrations.Integrations;
    using BarTender.Services.Integrations.Properties;
    using Seagull.Framework.Serialization;

    /// <summary>
    /// Represents a bi-directional socket action.
    /// </summary>
    [Serializable]
    [XmlRoot("ReadSocketAction")]
    public class ReadSocketAction : IntegrationAction
    {
        #region Constructor 

        /// <summary>
        /// Constructor
        /// </summary>
        public ReadSocketAction()
        {
            // The constructor sets every default so that attributes omitted from the XML fall back
            // to the values named in the DefaultValue attributes, which the serializer leaves out
            // when they match.
            InitializeProperties_ReadSocketAction();
        }

        #region Public Methods

        /// <summary>
        /// Initializes the properties.
        /// </summary>
        public void InitializeProperties_ReadSocketAction()
        {
            // Name is assigned before TypeName because the type name is derived from it.
            Name = Resources.DefaultValue_ReadSocketDataAction_Name;
            TypeName = MakeActionTypeName(Name);
            Protocol = SocketProtocol.Tcp;
            // The port 1024 matches SocketIntegration.DefaultPort, so a default action pairs with
            // a default socket integration.
            Port = 1024;
            // By default reading completes when the peer disconnects; the other TriggerEvent
            // subclasses each map to their own XML element name.
            TriggerEvent = new DisconnectedStreamDataEvent();
            // A timeout of zero keeps the default given by DefaultValue(0), so nothing is written
            // to the XML for it.
            ReadTimeout = 0;
            WriteTimeout = 0;
            WelcomeMessage = string.Empty;
            ResponseMessage = string.Empty;
            Encoding = ActionTextEncoding.UnicodeUTF8;
            ResponseAddress = string.Empty;
            // A ResponsePort of -1 means no response port is set, and it matches DefaultValue(-1)
            // so it is not serialized.
            ResponsePort = -1;
            HostIPAddress = string.Empty;
            // ContentData has no DefaultValue, so it is always written to the XML.
            ContentData = new ContentData();
            ReadFromInboundConnection = false;
            // The default variable name "EventData" must match DefaultValue("EventData") to be
            // left out of the serialized form.
            DataContentVariable = "EventData";
        }
        #endregion Public Methods
        #endregion Constructor

        /// <summary>
        /// Gets and sets the Protocol which determines communication rules and the 
        /// type of communication connection
        /// </summary>
        [XmlAttribute]
        [DefaultValue(SocketProtocol.Tcp)]
        public SocketProtocol Protocol { get; set; }

      
        /// <summary>
        /// Gets and sets the port number over which the action communicates. The Port property should be set to the same value as the RequestPort 
        /// property of the socket integration which it trigger
        /// </summary>
        [DefaultValue(1024)]
        [XmlAttribute]
        public int Port { get; set; }

        /// <summary>
        /// Gets and sets the TriggerEvent Type
        /// </summary>
        [XmlElement("TriggerEvent.Disconnected", typeof(DisconnectedStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterSequence", typeof(CharacterSequenceStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterNumber", typeof(CharacterNumberStreamDataEvent))]
        [XmlElement("TriggerEvent.Idle", typeof(IdleStreamDataEvent))]
        public StreamDataEvent TriggerEvent { get; set; }

        /// <summary>
        /// Gets and sets the ReadTimeout in milliseconds. To wait indefinitely setting this value to zero or 
        /// any negative value will return immediately and return data only if required data is immediately available
        /// </summary>
        [DefaultValue(0)]
        [XmlAttribute]
        public int ReadTimeout { get; set; }

        /// <summary>
        /// Gets and sets the WriteTimeout in milliseconds.  To wait indefinitely setting this value to zero or 
        /// any negative value will return immediately and return data only if required data is immediately available
        /// </summary>
        [DefaultValue(0)]
        [XmlAttribute]
        public int WriteTimeout { get; set; }

        /// <summary>
        /// Gets and sets the message string that is sent to the client when accepting a new connection. If this 
        /// value is empty no welcome message is sent
        /// </summary>
        [DefaultValue("")]
        [XmlElement]
        public SerializableString WelcomeMessage { get; set; }

        /// <summary>
        /// Gets and sets the message string that is sent back to the client. If this value is empty 
        /// no response is returned
        /// </summary>  
        [XmlElement]
        [DefaultValue("")]
        public SerializableString ResponseMessage { get; set; }

        /// <summary>
        /// Gets and sets the ActionTextEncoding to be used when translating the ReadSocketAction's data to a string.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding Encoding { get; set; }

        /// <summary>
        /// When using the 'Client Action' socket mode the Integration will send out a response only to the 
        /// destination IP specified using this property
        /// </summary>  
        [XmlAttribute]
        [DefaultValue("")]
        public string ResponseAddress { get; set; }

        /// <summary>
        /// When using the 'Client Action' socket mode the Integration will send out a resposne only to the 
        /// the destination port specified using this property
        /// </summary>
        [XmlAttribute]
        [DefaultValue(-1)]
        public int ResponsePort { get; set; }

        /// <summary>
        /// Gets and sets the Host name or IP address the action should bind to. If left empty the action will bind 
        /// to any address  
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string HostIPAddress { get; set; }

        /// <summary>
        /// Gets and sets the ContentData property which is used to determine the format of the actions input content
        /// </summary>        
        [XmlElement]
        public ContentData ContentData { get; set; }

        /// <summary>
        /// When true the action will read from any inbound IntegrationConnection that is sent to it otherwise it 
        /// will establish its own listener connection and wait on that as well as any inbound connection for data. 
        /// </summary>        
        [XmlAttribute]
        [DefaultValue(false)]
        public bool ReadFromInboundConnection { get; set; }

        /// <summary>
        /// Gets and sets the name of a new variable that is created in the active Document and assigned the socketData value.
        /// </summary>        
        [XmlAttribute]
        [DefaultValue("EventData")]
        public string DataContentVariable { get; set; }

        /// <summary>
        /// Determines if the welcome message needs to be serialized.
        /// </summary>
        /// <returns>True if a serialization is required</returns>
        public bool ShouldSerializeWelcomeMessage()
        {
            // XmlSerializer calls this by naming convention; an empty or null welcome message is
            // left out of the XML instead of being written as an empty element.
            return !string.IsNullOrEmpty(WelcomeMessage);
        }

        /// <summary>
        /// Determines if the response message needs to be serialized.
        /// </summary>
        /// <returns>True if a serialization is required</returns>
        public bool ShouldSerializeResponseMessage()
        {
            // This works like ShouldSerializeWelcomeMessage: an empty or null response message
            // produces no element.
            return !string.IsNullOrEmpty(ResponseMessage); 
        }
    }
}
