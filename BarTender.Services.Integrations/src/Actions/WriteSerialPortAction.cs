using System;
using System.ComponentModel;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Integrations;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Use the WriteSerialPortAction to write messages to serial ports.  Serial ports
    /// are a common way to exchange information with printers, scales, and legacy applications.
    /// </summary>
    [XmlRoot("WriteSerialPortAction")]
    [Serializable]
    public class WriteSerialPortAction : IntegrationAction
    {
        /// <summary>
        /// Writes Message to a serial port using the encoding given.
        /// </summary>
        public WriteSerialPortAction()
        {
            InitializeProperties_WriteSerialPortAction();
        }

        public void InitializeProperties_WriteSerialPortAction()
        {
            // Port and Message start as non-null objects, so their elements are always written.
            Port = new SerialInterfacePort();
            Message = new DataTarget();
            // UTF-8 by default, matching DefaultValue, so it is omitted from XML.
            Encoding = ActionTextEncoding.UnicodeUTF8;
            SendToInboundCounnection = false;
            Name = Resources.DefaultValue_WriteSerialPortAction_Name;
            // Must follow the Name assignment so the template uses the default name.
            TypeName = MakeActionTypeName(Name);
        }

        /// <summary>
        /// The Serial Port parameters used for the connection
        /// </summary>
        [XmlElement]
        public SerialInterfacePort Port { get; set; }

        /// <summary>
        /// Message is a pointer to the place to get the message.  Usually that
        /// is the message sent via a message queue, but sometimes it is 
        /// a variable or a file.
        /// </summary>
        [XmlElement]
        public DataTarget Message { get; set; }

        /// <summary>
        /// Specifies the encoding to use when converting the Message the character bytes.
        /// </summary>
        [XmlAttribute, DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding Encoding { get; set; }

        /// <summary>
        /// Sync the output stream with the incoming response stream.  This basically
        /// instructs the system to write the output stream to the incoming response
        /// connection stream after it has been opened for all other trigger types.
        /// </summary>
        [XmlAttribute, DefaultValue(false)]
        public bool SendToInboundCounnection { get; set; }
    }
}
