namespace BarTender.Services.Integrations.Integrations
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using BarTender.Services.Integrations.Actions;
    using BarTender.Services.Integrations.Properties;

    using Seagull.Framework;
    using Seagull.Framework.Serialization;

    /// <summary>
    /// Represents a socket integration that receives events when a various data conditions 
    /// are met on a socket.
    /// </summary>
    [Serializable]
    [XmlRoot("SocketIntegration")]
    public class SocketIntegration : Integration
    {
        #region Constructor

        /// <summary>
        /// The default port used by this Integration.
        /// </summary>
        public const int DefaultPort = 1024;

        /// <summary>
        /// Constructor
        /// </summary>
        public SocketIntegration()
        {
            // All defaults are set here, and they match the DefaultValue attributes so that
            // unchanged values stay out of the XML.
            InitializeProperties_SocketIntegration();
        }

        #region Public Methods
        /// <summary>
        /// Initializes the properties.
        /// </summary>
        public void InitializeProperties_SocketIntegration()
        {
            // The port must equal ReadSocketAction.Port when this integration triggers those
            // actions, and both default to 1024.
            Port = DefaultPort;
            ReadTimeout = 0;
            WriteTimeout = 0;
            // The default of 128 simultaneous connections matches DefaultValue(128); connections
            // beyond the limit are refused.
            MaximumConnections = 128;
            TriggerEvent = new DisconnectedStreamDataEvent();
            Encoding = ActionTextEncoding.UnicodeUTF8;
            Protocol = SocketProtocol.Tcp;
            ResponseAddress = string.Empty;
            // A ResponsePort of -1 means no response port is set.
            ResponsePort = -1;
            HostIPAddress = string.Empty;
            WelcomeMessage = string.Empty;
            ResponseMessage = string.Empty;
            // Name is set before TypeName because the type name is derived from the name.
            Name= Resources.DefaultValue_SocketIntegration_Name;
            TypeName = MakeIntegrationTypeName(Name);
        }
        #endregion
        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Gets and sets the port number that the Integration will listen to for TCP or UDP requests. If this integration is set to trigger
        /// an action (such as printing a label) for each client request then this property setting should match the Port property setting of
        /// the ReadSocketActions which are being triggered
        /// </summary>
        [DefaultValue(DefaultPort)]
        [XmlAttribute]
        public int Port { get; set; }

        /// <summary>
        /// Gets and sets the Integration timeout in milliseconds when reading from the connection. This setting applies when the 
        /// Integration is reading from an incoming or outgoing ReadSocketAction command
        /// </summary>
        [DefaultValue(0)]
        [XmlAttribute]
        public int ReadTimeout { get; set; }

        /// <summary>
        /// Gets and sets the Integration timeout in milliseconds when writing from the connection. This setting applies when the 
        /// Integration is writing from an incoming or outgoing ReadSocketAction command
        /// </summary>
        [DefaultValue(0)]
        [XmlAttribute]
        public int WriteTimeout { get; set; }

        /// <summary>
        /// Gets and sets the number of connections that the Integration will allow simultaneously. If the number of simultaneous
        /// connections reaches this value then any requests made by clients when attempting to connect will be denied (connection refused).
        /// </summary>
        [DefaultValue(128)]
        [XmlAttribute]
        public int MaximumConnections { get; set; }

        /// <summary>
        /// Gets and sets a message string that is sent to the client upon connection This message string can be any UTF-8 string including 
        /// tokens and variables. If the string is empty no Welcome message is sent
        /// </summary>
        [DefaultValue("")]
        [XmlElement]
        public SerializableString WelcomeMessage { get; set; }

        /// <summary>
        /// Gets and sets a message that is sent back to the client once the TriggerEvent conditions are met.  This message string is 
        /// used for situations where the Integration will not trigger an action (such as printing a label).  This message can be any 
        /// UTF-8 string including variables and tokens.  This property is generally not used when the protocol is set to UDP since UDP 
        /// data is connectionless. If the string is empty no message response is returned
        /// </summary>
        [DefaultValue("")]
        [XmlElement]
        public SerializableString ResponseMessage { get; set; }

        /// <summary>
        /// Gets and sets the ActionTextEncoding to be used when translating the Integration's data to a string.
        /// </summary>
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        [XmlAttribute]
        public ActionTextEncoding Encoding { get; set; }

        /// <summary>
        /// Gets or sets the event that determines when to stop reading data from the
        /// integration connection.
        /// </summary>
        [XmlElement("TriggerEvent.Idle", typeof(IdleStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterNumber", typeof(CharacterNumberStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterSequence", typeof(CharacterSequenceStreamDataEvent))]
        [XmlElement("TriggerEvent.Disconnected", typeof(DisconnectedStreamDataEvent))]
        public StreamDataEvent TriggerEvent { get; set; }

        /// <summary>
        /// Gets and sets a value indicating the protocol (Either TCP or UDP) that this integration will use to listen for incoming 
        /// data. UDP is connectionless and can send or receive datagrams.
        /// </summary>
        [DefaultValue(SocketProtocol.Tcp)]
        [XmlAttribute]
        public SocketProtocol Protocol { get; set; }

        /// <summary>
        /// When using the 'Request'  mode the Integration will send out a packet only to the destination IP specified using this property. 
        /// When using the 'ReceiveDatagram' mode, this value is the IP address the Integration must be set from .
        /// </summary>
        [DefaultValue("")]
        [XmlAttribute]
        public string ResponseAddress { get; set; }

        /// <summary>
        /// When using the 'Request' mode the Integration will send out a packet only to the the destination port specified using this property.
        /// When using the 'ReceiveDatagram' mode, this value is the port number the integration must receive data from. 
        /// </summary>
        [DefaultValue(-1)]
        [XmlAttribute]
        public int ResponsePort { get; set; }

        /// <summary>
        /// Gets and sets the Host name or IP address the action should bind to. If empty any address is accepted
        /// </summary>
        [DefaultValue("")]
        [XmlAttribute]
        public string HostIPAddress { get; set; }

        #endregion Public Properties
        
        /// <summary>
        /// Determines whether or not to serialize the welcome message.
        /// </summary>
        /// <returns>boolean determination to serialize the welcome message</returns>
        public bool ShouldSerializeWelcomeMessage()
        {
            // XmlSerializer finds this method by naming convention, so an empty or null welcome
            // message writes no element.
            return !string.IsNullOrEmpty(WelcomeMessage);
        }

        /// <summary>
        /// Determines whether or not to serialize the response message.
        /// </summary>
        /// <returns>boolean determination to serialize the response message</returns>
        public bool ShouldSerializeResponseMessage()
        {
            // An empty or null response message is omitted in the same way as the welcome message.
            return !string.IsNullOrEmpty(ResponseMessage);
        }
    }
}
