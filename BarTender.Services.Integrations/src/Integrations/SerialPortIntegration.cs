/*
 * Holds the settings for a serial port integration: the port, a trigger event, optional welcome
 * and response messages, and a text encoding. The encoding is stored as a System.Text.Encoding and
 * exposed as an ActionTextEncoding, converted through its codepage in each direction. XML
 * therefore stores only the enum value.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

using Integrations = BarTender.Services.Integrations.Integrations;
using BarTender.Services.Integrations.Properties;
using Seagull.Framework.Serialization;

namespace BarTender.Services.Integrations.Integrations
{
    [Serializable]
    [XmlRoot("SerialPortIntegration")]
    public class SerialPortIntegration : Integration
    {
        public SerialPortIntegration()
            : base()
        {
            InitializeProperties_SerialPortIntegration();
        }

        public void InitializeProperties_SerialPortIntegration()
        {
            this.Port = new SerialInterfacePort();
            // The Encoding property converts this field on every get and set.
            this._encoding = System.Text.Encoding.UTF8; //default will be UTF-8
            this.TriggerEvent = new IdleStreamDataEvent(200);
            this.WelcomeMessage = (SerializableString)string.Empty;
            this.ResponseMessage = (SerializableString)string.Empty;
            this.Name = Resources.DefaultValue_SerialPortIntegration_Name;
            this.TypeName = MakeIntegrationTypeName(Name);
        }

        [XmlElement]
        public SerialInterfacePort Port { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public SerializableString WelcomeMessage { get; set; }

        [XmlElement]
        [DefaultValue("")]
        public SerializableString ResponseMessage { get; set; }

        [XmlAttribute]
        public ActionTextEncoding Encoding
        {
            get
            {
                // Maps the stored codepage back to the enum member with that numeric value, and
                // throws ArgumentException if ActionTextEncoding does not define it. Setting
                // WindowsDefault stores Encoding.Default, so a later get returns the member whose
                // value equals that encoding's codepage.
                return this._encoding.CodePage.ToActionTextEncoding();
            }
            set
            {
                this._encoding = value.ToSystemTextEncoding();
            }
        }

        public bool ShouldSerializeWelcomeMessage()
        {
            // XmlSerializer calls these methods by name, so the welcome and response messages are
            // written only when they are non-empty.
            return !string.IsNullOrEmpty((string)this.WelcomeMessage);
        }

        public bool ShouldSerializeResponseMessage()
        {
            return !string.IsNullOrEmpty((string)this.ResponseMessage);
        }

        [XmlElement("TriggerEvent.Idle", typeof(IdleStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterSequence", typeof(CharacterSequenceStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterNumber", typeof(CharacterNumberStreamDataEvent))]
        public StreamDataEvent TriggerEvent { get; set; }

        private System.Text.Encoding _encoding;
    }
}
