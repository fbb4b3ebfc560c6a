/*
 * Gives a running script its view of the host action. It provides a copy of the action context's
 * variables as input, an empty dictionary for outputs, and the script action's cancellation token.
 * It also looks up socket, serial port and integration connections that are already open. Log
 * messages at four levels are routed back through the script action. One instance is built from a
 * ScriptAction and an ActionContext and keeps both for its lifetime.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// RunScriptContext
    /// </summary>
    internal class RunScriptContext : IRunScriptContext
    {
        private ScriptAction _scriptAction = null;
        private ActionContext _actionContext = null;

        public RunScriptContext(ScriptAction scriptAction, ActionContext actionContext)
        {
            this._scriptAction = scriptAction;
            this._actionContext = actionContext;

            // Variables must be a VariableDictionary here; its inner dictionary is copied, so
            // adding, removing or replacing entries in InputVariables does not change the
            // context's variables.
            var dictionary = (_actionContext.Variables as VariableDictionary).Dictionary;
            InputVariables = new Dictionary<string, object>(dictionary);
            OutputVariables = new Dictionary<string, object>();
        }

        public CancellationToken CancellationToken
        {
            get { return _scriptAction.CancelToken; }
        }

        public Dictionary<string, object> InputVariables { get; private set; }
        public Dictionary<string, object> OutputVariables { get; private set; }

        public Socket GetExistingSocketConnection(string hostName, int port, ProtocolType protocolType)
        {
            // Only TCP and UDP map to the connection store's protocols; any other ProtocolType
            // returns null without a lookup.
            switch (protocolType)
            {
                case ProtocolType.Tcp:
                    return _actionContext.Connections.GetSocketConnection(hostName, port, SocketProtocol.Tcp);
                case ProtocolType.Udp:
                    return _actionContext.Connections.GetSocketConnection(hostName, port, SocketProtocol.Udp);
            }

            return null;
        }

        public System.IO.Ports.SerialPort GetExistingSerialPortConnection(string portName, int baudRate, System.IO.Ports.Parity parity, int dataBits, System.IO.Ports.StopBits stopBits)
        {
            // The lookup also reports a connection string through an out parameter; it is not
            // exposed to scripts and is discarded.
            string serialPortConnectionString = null;
            return _actionContext.Connections.GetSerialPortConnection(portName, baudRate, parity, dataBits, stopBits, out serialPortConnectionString);
        }

        public object GetIntegrationConnectionObject()
        {
            object obj = null;
            // The integration connection is stored under a fixed key; the result is null when no
            // entry with that key exists.
            _actionContext.Connections.TryGetValue("Integration Connection", out obj);
            return obj;
        }

        public void WriteTraceMessage(string message, params object[] args)
        {
            // The message and args are passed on unformatted to the script action, together with
            // this context.
            _scriptAction.WriteMessage(_actionContext, ActionMessageLevel.Trace, message, args);
        }

        public void WriteInfoMessage(string message, params object[] args)
        {
            _scriptAction.WriteMessage(_actionContext, ActionMessageLevel.Info, message, args);
        }

        public void WriteWarningMessage(string message, params object[] args)
        {
            _scriptAction.WriteMessage(_actionContext, ActionMessageLevel.Warning, message, args);
        }

        public void WriteErrorMessage(string message, params object[] args)
        {
            _scriptAction.WriteMessage(_actionContext, ActionMessageLevel.Error, message, args);
        }
    }
}
