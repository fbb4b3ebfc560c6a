/*
 * Holds the serializable settings for an action that reads text from a serial port: the port, the
 * text encoding (UTF-8 by default), the event that decides when buffered input is treated as
 * complete, whether to read from an inbound connection, and the variable that receives the data.
 * The constructor sets each default, and TypeName is computed from Name only after Name is set.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;

using BarTender.Services.Integrations.Properties;
using Integrations = BarTender.Services.Integrations.Integrations;

namespace BarTender.Services.Integrations.Actions
{
    [Serializable]
    [XmlRoot("ReadSerialPortAction")]
    public class ReadSerialPortAction : IntegrationAction
    {
        public ReadSerialPortAction()
            : base()
        {
            InitializeProperties_ReadSerialPortAction();
        }

        public void InitializeProperties_ReadSerialPortAction()
        {
            this.Port = new BarTender.Services.Integrations.Integrations.SerialInterfacePort();
            this.Encoding = ActionTextEncoding.UnicodeUTF8;
            this.TriggerEvent = new Integrations.IdleStreamDataEvent(200);
            this.ReadFromInboundCounnection = false;
            this.ContentData = new ContentData();
            Name = Resources.DefaultValue_ReadSerialPortAction_Name;
            TypeName = MakeActionTypeName(Name);
            DataContentVariable = "EventData";
        }

        [XmlElement]
        public Integrations.SerialInterfacePort Port { get; set; }

        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding Encoding { get; set; }

        /// <summary>
        /// XmlSerializer picks the element name from the runtime type of TriggerEvent when writing,
        /// and picks the subclass from the element name when reading. Only these three subclasses
        /// are mapped, and any other StreamDataEvent type makes serialization throw.
        /// </summary>
        [XmlElement("TriggerEvent.Idle", typeof(Integrations.IdleStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterSequence", typeof(Integrations.CharacterSequenceStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterNumber", typeof(Integrations.CharacterNumberStreamDataEvent))]
        public Integrations.StreamDataEvent TriggerEvent { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool ReadFromInboundCounnection { get; set; }

        [XmlElement]
        public ContentData ContentData { get; set; }

        [XmlAttribute]
        [DefaultValue("EventData")]
        public string DataContentVariable { get; set; }
    }
}
