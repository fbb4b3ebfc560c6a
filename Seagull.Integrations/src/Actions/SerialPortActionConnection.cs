/*
 * Gets the serial port that a read or write serial port action uses. The port comes from the
 * context's inbound integration connection, from the context's connection cache, or by opening a
 * new one from the action's settings. Open picks the read or write action, delegates to
 * OpenConnectionForSerialPortAction and traces the message that call returns. Close stops
 * listening, and only for a newly opened port does it pass the port to the context's connections.
 * _isConnectionFromStreamCache carries which case happened from Open to Close.
 */
using System;
using System.IO.Ports;
using Seagull.Framework.Text;
using Seagull.Integrations.Integrations;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Actions
{
    public class SerialPortActionConnection : SerialPortConnection
    {
        private IntegrationAction _actionProperties;
        private bool _isConnectionFromStreamCache = true;
        
        public SerialPortActionConnection(IntegrationAction actionProperties, ActionContext actionContext)
        {
            _connectedSerialPort = null;
            _actionContext = actionContext;
            // Only a read action supplies a trigger event for incoming data. A write action has
            // none, and any other action type raises ArgumentException.
            if (actionProperties is ReadSerialPortAction)
            {
                _streamDataEvent = ((ReadSerialPortAction)actionProperties).TriggerEvent;
            }
            else if (actionProperties is WriteSerialPortAction)
            {
                _streamDataEvent = null;
            }
            else
            {
                throw new ArgumentException("actionProperties");
            }
            _actionProperties = actionProperties;
        }

        /// <summary>
        /// The actionContext argument is used only to write the trace message; the port lookup uses
        /// the context given to the constructor.
        /// </summary>
        public override bool Open(ActionContext actionContext)
        {
            // Make the SerialPortActionConnection support cache.
            ReadSerialPortAction readAction = _actionProperties as ReadSerialPortAction;
            WriteSerialPortAction writeAction = _actionProperties as WriteSerialPortAction;

            if (readAction == null && writeAction == null)
            {
                return false;
            }

            bool inboundConnection = false;
            bool opened = false;
            string memebers = null;

            // Get inbound connection info
            if (readAction != null)
            {
                inboundConnection = readAction.ReadFromInboundCounnection;
                opened = this.OpenConnectionForSerialPortAction(inboundConnection, readAction.Port, readAction.Encoding, out memebers);

                // Only the cached-connection lookup sets the trace text, so inbound ports produce
                // no trace message.
                if (opened && !string.IsNullOrEmpty(memebers))
                    readAction.WriteMessage(actionContext, ActionMessageLevel.Trace, memebers);
            }
            else
            {
                inboundConnection = writeAction.SendToInboundCounnection;
                opened = this.OpenConnectionForSerialPortAction(inboundConnection, writeAction.Port, writeAction.Encoding, out memebers);

                if (opened && !string.IsNullOrEmpty(memebers))
                    writeAction.WriteMessage(actionContext, ActionMessageLevel.Trace, memebers);
            }

            return opened;
        }

        public override void Close()
        {
            this.StopListening();

            // Ports taken from the inbound connection or from the cache are left alone. A port
            // opened directly is passed to SetSerialPortConnection.
            if (!this._isConnectionFromStreamCache)
            {
                if (this._connectedSerialPort != null && this._actionContext != null)
                {
                    this._actionContext.Connections.SetSerialPortConnection(this._connectedSerialPort);
                }
            }
        }

        #region Private

        private static SerialPort GetInBoundSerialPortConnection(ActionContext actionContext)
        {
            // Returns null when the "Integration Connection" entry is missing or holds something
            // other than a SerialPort.
            object inboundResult = null;
            actionContext.Connections.TryGetValue("Integration Connection", out inboundResult);
            if (inboundResult is SerialPort)
            {
                return inboundResult as SerialPort;
            }
            else
            {
                return null;
            }
        }

        private bool OpenConnectionForSerialPortAction(bool inBoundConnection, SerialInterfacePort port, ActionTextEncoding encoding, out string traceMessage)
        {
            string actionName = this._actionProperties.DisplayName;
            traceMessage = null;

            // Reset on every call so that a port opened directly by an earlier Open is not treated
            // as new again.
            this._isConnectionFromStreamCache = true;

            if (inBoundConnection)
            {
                var variables = _actionContext.Variables as VariableDictionary;
                // An inbound action needs the SerialPortName variable and a SerialPort under
                // "Integration Connection". If either is missing,
                // InvalidIntegrationActionException is thrown; a port that is found but closed is
                // opened.
                if (variables.Contains("SerialPortName"))
                {
                    _connectedSerialPort = GetInBoundSerialPortConnection(_actionContext);                  
                    
                    if (this._connectedSerialPort == null)
                    {
                        throw new InvalidIntegrationActionException(Resources.Msg_WriteSerialPortAction_InvalidInboundConnection, actionName, _actionContext.Variables["SerialPortName"]);
                    }
                    if (!_connectedSerialPort.IsOpen)
                    {
                        _connectedSerialPort.Open();
                    }
                    
                    return true;
                    
                }
                else
                {
                    throw new InvalidIntegrationActionException(Resources.Msg_WriteSerialPortAction_UnableFindInBoundSerialPortName, actionName);
                }
            }
            else
            {
                // Not Inbound using cache Serial Port. 
                this._connectedSerialPort = _actionContext.Connections.GetSerialPortConnection(port.PortName, port.BaudRate, port.Parity, port.DataBits, port.StopBits, out traceMessage);

                // A port returned by the cache is reused, and it is opened first if it is closed.
                if (this._connectedSerialPort != null)
                {
                    if (!this._connectedSerialPort.IsOpen)
                        this._connectedSerialPort.Open();
                    return true;
                }
                else
                {
                    // Only this path clears the flag, so Close later hands the new port to the
                    // context's connections.
                    _isConnectionFromStreamCache = false;

                    this._connectedSerialPort = SerialInterfacePort.OpenConnection(port, encoding.ToSystemTextEncoding());
                    // A null from OpenConnection becomes an exception, so this method either
                    // returns true or throws. Only Open returns false, and only for an unsupported
                    // action type.
                    if (this._connectedSerialPort == null)
                    {
                        throw new InvalidIntegrationActionException(Resources.Msg_WriteSerialPortAction_OpenConnectionToSerialPortFailed, actionName, port.PortName);
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }
        #endregion
    }
}
