using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// A context for running integration scripts.
    /// </summary>
    public interface IRunScriptContext
    {
        #region Input & Output variables

        /// <summary>
        /// Variables read in from a script job.
        /// </summary>
        Dictionary<string, object> InputVariables { get; }

        /// <summary>
        /// Variables that are written back out to a script job.
        /// </summary>
        Dictionary<string, object> OutputVariables { get; }

        #endregion

        #region Communication

        /// <summary>
        /// Returns a socket for the client side of a TCP socket connection.
        /// </summary>
        /// <param name="hostName">The name of the host.</param>
        /// <param name="port">The port.</param>
        /// <param name="protocolType">The protocol type.</param>
        Socket GetExistingSocketConnection(string hostName, int port, ProtocolType protocolType);

        /// <summary>
        /// Returns a serial port object.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="parity">The parity</param>
        /// <param name="dataBits">The number of data bits.</param>
        /// <param name="stopBits">The number of stop bits.</param>
        SerialPort GetExistingSerialPortConnection(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits);

        #endregion

        #region Integration connection

        /// <summary>
        /// Returns a connection object that can be used for printer-specific communication.
        /// </summary>
        /// <remarks>
        /// This method should only be used in scripts that were triggered manually (such as from 
        /// BarTender Integration Builder or the Integration Script Designer) or that are triggered 
        /// to run after connecting and establishing two-way communication with the printer.
        /// </remarks>
        /// <returns>
        /// This method returns a connection to the printer.  For printers connected to USB or Parallel 
        /// ports, the return value is an instance of a .NET-derived port class.  For printers connected 
        /// to a TCP port, the return value is an instance of the <see cref="Socket"/> class.  For all 
        /// other connections, this method returns <b>null</b>.
        /// </returns>
        object GetIntegrationConnectionObject();

        #endregion

        #region Message logging

        /// <summary>
        /// Writes a trace message to the event log.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">An array of objects to write using the format.</param>
        void WriteTraceMessage(string message, params object[] args);

        /// <summary>Writes an information message to the event log.</summary>
        /// <param name="message">The message.</param>
        /// <param name="args">An array of objects to write using the format.</param>
        void WriteInfoMessage(string message, params object[] args);

        /// <summary>
        /// Writes a warning  message to the event log.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">An array of objects to write using the format.</param>
        void WriteWarningMessage(string message, params object[] args);

        /// <summary>
        /// Writes an error message to the event log.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="args">An array of objects to write using the format.</param>
        void WriteErrorMessage(string message, params object[] args);

        #endregion

        #region Cancellation

        /// <summary>
        /// Gets token that may be monitored for
        /// integration canceling.
        /// </summary>
        CancellationToken CancellationToken { get; }

        #endregion
    }
}
