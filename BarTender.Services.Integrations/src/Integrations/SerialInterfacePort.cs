/*
 * Serializable serial-port settings stored as XML attributes, using the System.IO.Ports enums for
 * parity, stop bits and handshake.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Integrations
{
    [XmlRoot("SerialInterfacePort")]
    [Serializable]
    public class SerialInterfacePort
    {
        public SerialInterfacePort()
        {
            // Defaults are COM1 at 9600 baud, 8 data bits, no parity, one stop bit and no
            // handshake; no property carries a DefaultValue attribute, so every value is written.
            PortName = "COM1";
            BaudRate = 9600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Handshake = Handshake.None;
        }

        [XmlAttribute]
        public string PortName { get; set; }

        [XmlAttribute]
        public int BaudRate { get; set; }

        [XmlAttribute]
        public int DataBits { get; set; }

        [XmlAttribute]
        public Parity Parity { get; set; }

        [XmlAttribute]
        public StopBits StopBits { get; set; }

        [XmlAttribute]
        public Handshake Handshake { get; set; }

    }
}
