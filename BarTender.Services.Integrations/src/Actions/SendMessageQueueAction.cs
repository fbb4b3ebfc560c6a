namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using BarTender.Services.Integrations.Properties;

    /// <summary>
    /// Represents a send message queue action.
    /// </summary>
    [Serializable]
    [XmlRoot("SendMessageQueueAction")]
    public class SendMessageQueueAction : IntegrationAction
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SendMessageQueueAction()
        {
            // All defaults are set through the public initializer, which can be called again to
            // reset the action.
            InitializeProperties_SendMessageQueueAction();
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Initializes the properties.
        /// </summary>
        public void InitializeProperties_SendMessageQueueAction()
        {
            Queue = string.Empty;
            QueueMessageFormat = QueueMessageFormat.XML;
            QueueMessageEncoding = ActionTextEncoding.UnicodeUTF8;
            // A new DataTarget already starts with an empty value, so the next line only restates
            // it. Body is always present and is serialized as an element.
            Body = new DataTarget();
            // An empty body is not written to the XML because DataTarget.ShouldSerializeValue
            // skips empty strings.
            Body.Value = string.Empty;
            Label = string.Empty;
            Transactional = false;
            Recoverable = false;
            DeliveryCheck = false;
            // The delivery check timeout of 2000 ms applies only when DeliveryCheck is true, and
            // it matches DefaultValue(2000).
            DeliveryCheckTimeoutMilliseconds = 2000;
            Name= Resources.DefaultValue_SendMessageQueueAction_Name;
            TypeName = MakeActionTypeName(Name);
        }
        #endregion Public Methods

        /// <summary>
        /// Gets and sets the OS path to the message queue that will receive messages.
        /// </summary>
        [DefaultValue("")]
        [XmlAttribute]
        public string Queue { get; set; }

        /// <summary>
        /// Gets and sets the format of the message to be sent to the Queue. 
        /// </summary>
        [XmlAttribute]
        [DefaultValue(QueueMessageFormat.XML)]
        public QueueMessageFormat QueueMessageFormat { get; set; }
        

        /// <summary>
        /// Gets and sets the ActionTextEncoding to be used when translating the queue's body message. XML Only.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding QueueMessageEncoding { get; set; }

        /// <summary>
        /// Gets and sets the content of the message to send to the Queue.
        /// </summary>
        [XmlElement]
        public DataTarget Body { get; set; }

        /// <summary>
        /// Gets and sets the label of this message.
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public string Label { get; set; }
        
        /// <summary>
        /// Gets and sets a value that indicates whether the send operation executes within a transaction.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Transactional { get; set; }

        /// <summary>
        ///  Gets and sets a value that indicates whether the queue message is guaranteed delivery.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Recoverable { get; set; }

        /// <summary>
        /// Gets and sets a value that indicates whether the send operation should result in a time-consuming 
        /// check that verifies success.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool DeliveryCheck { get; set; }

        /// <summary>
        /// Gets and sets the time-out in milliseconds which will be used to check delivery of the queue message.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(2000)]
        public int DeliveryCheckTimeoutMilliseconds { get; set; }
    }
}
