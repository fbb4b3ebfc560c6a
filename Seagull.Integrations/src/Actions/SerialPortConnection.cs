using System;
using System.IO.Ports;
using System.Threading;
using Seagull.Integrations.Integrations;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// A serial port that an integration or a serial-port action reads and writes: the received
    /// bytes go into the trigger's stream data event, which signals when a message is complete.
    /// </summary>
    public abstract class SerialPortConnection
    {
        protected SerialPort _connectedSerialPort;
        protected ActionContext _actionContext;
        protected StreamDataEvent _streamDataEvent;
        private bool _listening;
        private Timer _poll;

        /// <summary>Makes and opens the connection of a serial-port integration or action.</summary>
        public static SerialPortConnection CreateSerialPortConnection(IntegrationAction action, ActionContext actionContext)
        {
            SerialPortConnection connection;
            var integration = action as SerialPortIntegration;
            if (integration != null)
                connection = new IntegrationSerialPortConnection(integration, actionContext);
            else
                connection = new SerialPortActionConnection(action, actionContext);
            connection.Open(actionContext);
            return connection;
        }

        public abstract bool Open(ActionContext actionContext);

        public virtual void Close()
        {
            StopListening();
            if (_connectedSerialPort != null)
                _connectedSerialPort.Close();
        }

        public bool IsOpen()
        {
            return _connectedSerialPort != null && _connectedSerialPort.IsOpen;
        }

        public void SendString(CancellationToken cancelToken, string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            SendBytes(cancelToken, _connectedSerialPort.Encoding.GetBytes(text));
        }

        public void SendBytes(CancellationToken cancelToken, byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return;
            cancelToken.ThrowIfCancellationRequested();
            _connectedSerialPort.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads what the port holds now into the stream data event.</summary>
        public void ReceiveData()
        {
            if (_streamDataEvent == null || !IsOpen())
                return;
            int count = _connectedSerialPort.BytesToRead;
            if (count <= 0)
                return;
            var buffer = new byte[count];
            int read = _connectedSerialPort.Read(buffer, 0, count);
            int used;
            _streamDataEvent.AppendBuffer(buffer, read, false, out used);
            _streamDataEvent.DataArrivedEvent.Set();
        }

        /// <summary>From now on each byte received goes into the stream data event.</summary>
        public void StartListening()
        {
            if (_listening || _connectedSerialPort == null)
                return;
            _connectedSerialPort.DataReceived += OnDataReceived;
            // Mono's SerialPort never raises DataReceived: there the port is polled instead.
            if (Type.GetType("Mono.Runtime") != null)
                _poll = new Timer(OnPoll, null, 50, Timeout.Infinite);
            _listening = true;
        }

        public void StopListening()
        {
            if (!_listening)
                return;
            _connectedSerialPort.DataReceived -= OnDataReceived;
            _listening = false;
            if (_poll != null)
                _poll.Dispose();
        }

        private void OnPoll(object state)
        {
            try
            {
                ReceiveData();
                if (_listening)
                    _poll.Change(50, Timeout.Infinite);
            }
            catch (Exception) { } // the port or the poll was closed meanwhile
        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            ReceiveData();
        }

        private class IntegrationSerialPortConnection : SerialPortConnection
        {
            private readonly SerialPortIntegration _integration;

            public IntegrationSerialPortConnection(SerialPortIntegration integration, ActionContext actionContext)
            {
                _integration = integration;
                _actionContext = actionContext;
                _streamDataEvent = integration.TriggerEvent;
            }

            public override bool Open(ActionContext actionContext)
            {
                _connectedSerialPort = SerialInterfacePort.OpenConnection(_integration.Port, _integration.Encoding.ToSystemTextEncoding());
                actionContext.Connections["Integration Connection"] = _connectedSerialPort;
                actionContext.Variables["SerialPortName"] = _integration.Port.PortName;
                return _connectedSerialPort != null;
            }
        }
    }
}
