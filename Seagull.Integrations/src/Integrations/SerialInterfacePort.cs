namespace Seagull.Integrations.Integrations {
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Text;
    using System.Xml.Serialization;
    using Properties = Seagull.Integrations.Properties;

    /// <summary>
    /// Represents a serial port configuration.
    /// </summary>
    [Serializable]
    [XmlRoot("SerialInterfacePort")]
    public class SerialInterfacePort {
        /// <summary>
        /// The list of valid BaudRates.
        /// </summary>
        public static List<int> ValidBaudRateList = new List<int> { 110, 300, 600, 1200, 2400, 4800, 9600, 19200, 28800, 38400, 43000, 56000, 57600, 115200, 128000, 230400, 256000, 460800, 921600 };

        /// <summary>
        /// The list of valid DataBits values.
        /// </summary>
        public static List<int> ValidDataBitsList = new List<int> { 5, 6, 7, 8 };

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialInterfacePort" /> class.
        /// </summary>
        public SerialInterfacePort() {
            // Defaults give the common 9600 8-N-1 setting with no handshake; COM1 may still fail
            // IsValid if it is absent on this machine.
            this.PortName = "COM1";
            this.BaudRate = 9600;
            this.DataBits = 8;
            this.Parity = Parity.None;
            this.StopBits = StopBits.One;
            this.Handshake = Handshake.None;
        }

        /// <summary>
        /// Gets or sets the port name, e.g. COM1 or COM2.
        /// </summary>
        [XmlAttribute]
        public string PortName { get; set; }

        /// <summary>
        /// Gets or sets the serial port baud rate.
        /// </summary>
        [XmlAttribute]
        public int BaudRate { get; set; }

        /// <summary>
        /// Gets or sets the serial port data bits.
        /// </summary>
        [XmlAttribute]
        public int DataBits { get; set; }

        /// <summary>
        /// Gets or sets the serial port parity.
        /// </summary>
        [XmlAttribute]
        public Parity Parity { get; set; }

        /// <summary>
        /// Gets or sets the serial port stop bits.
        /// </summary>
        [XmlAttribute]
        public StopBits StopBits { get; set; }

        /// <summary>
        /// Gets or sets the serial port handshake.
        /// </summary>
        [XmlAttribute]
        public Handshake Handshake { get; set; }

        /// <summary>
        /// Determines if the configuration is valid.
        /// </summary>
        /// <param name="errorMessage">The returned error message, if any.</param>
        /// <returns>True if the configuration is valid; false otherwise.</returns>
        public bool IsValid(out string errorMessage) {
            // Checks run in a fixed order and only the first failure is reported.
            if (!this.IsValidPortName(this.PortName)) {
                errorMessage = string.Format(Properties.Resources.Msg_SerialInterfacePort_InvalidPortName, this.PortName);
                return false;
            }

            // Only rates in ValidBaudRateList pass, so a rate like 14400 is rejected even if the
            // hardware supports it.
            if (!SerialInterfacePort.ValidBaudRateList.Contains(this.BaudRate)) {
                errorMessage = string.Format(Properties.Resources.Msg_SerialInterfacePort_InvalidBaudRate, this.BaudRate);
                return false;
            }

            if (!SerialInterfacePort.ValidDataBitsList.Contains(this.DataBits)) {
                errorMessage = string.Format(Properties.Resources.Msg_SerialInterfacePort_InvalidDataBits, this.DataBits);
                return false;
            }

            // Range checks catch enum values outside the defined members, which XML
            // deserialization or casts can produce.
            if (this.Parity < Parity.None || this.Parity > Parity.Space) {
                errorMessage = string.Format(Properties.Resources.Msg_SerialInterfacePort_InvalidParity, this.Parity);
                return false;
            }

            // StopBits.None lies inside this range, so it passes here although SerialPort rejects
            // it when set.
            if (this.StopBits < StopBits.None || this.StopBits > StopBits.OnePointFive) {
                errorMessage = string.Format(Properties.Resources.Msg_SerialInterfacePort_InvalidStopBits, this.StopBits);
                return false;
            }

            if (this.Handshake < Handshake.None || this.Handshake > Handshake.RequestToSendXOnXOff) {
                errorMessage = string.Format(Properties.Resources.Msg_SerialInterfacePort_InvalidHandshake, this.Handshake);
                return false;
            }

            // errorMessage is null exactly when the result is true.
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Opens the serial port connection based on the supplied configuration data.
        /// </summary>
        /// <param name="portConfig">The serial port configuration to open.</param>
        /// <param name="encoding">The encoding identifier to use for this port.</param>
        /// <returns>Returns a SerialPort reference if successful; otherwise null.</returns>
        public static SerialPort OpenConnection(SerialInterfacePort portConfig, Encoding encoding) {
            SerialPort port = null;

            // Setup
            try {
                // The constructor takes parity before data bits, unlike the property order here.
                port = new SerialPort(portConfig.PortName, portConfig.BaudRate, portConfig.Parity, portConfig.DataBits, portConfig.StopBits);
                port.Handshake = portConfig.Handshake;
                port.Encoding = encoding;
                // Short timeouts make blocking reads and writes return after 100 ms so the caller
                // can poll cancellation or disconnection.
                port.ReadTimeout = 100; // we want to time out quickly
                port.WriteTimeout = 100;
                // 1 MB buffers, i.e. 1,048,576 bytes each, absorb bursts while the reader is busy.
                port.ReadBufferSize = 1024 * 1024;
                port.WriteBufferSize = 1024 * 1024;

                // Open Serial Port
                port.Open();
            }
            catch (Exception){
                // A port that failed to open is disposed so the OS handle is not held; the
                // exception is still rethrown.
                if (port != null) {
                    port.Dispose();
                }

                port = null;
                throw;
            }

            return port;
        }

        private bool IsValidPortName(string PortName) {
            // null or empty name is not ok!
            if (string.IsNullOrEmpty(PortName)) {
                return false;
            }

            bool found = false;

            // Names must match an existing port exactly; the comparison is case-sensitive, so
            // "com1" fails where "COM1" exists.
            foreach (string name in System.IO.Ports.SerialPort.GetPortNames()) {
                if (name == PortName) {
                    found = true;
                    break;
                }
            }

            return found;
        }
    }
}
