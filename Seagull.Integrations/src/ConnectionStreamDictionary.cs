using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Net.Sockets;
using Seagull.Integrations.Actions;

namespace Seagull.Integrations
{
    /// <summary>
    /// The connections (sockets, serial ports, the triggering integration's connection) that the
    /// actions of one run share, by key. The top-most action group disposes them when its run ends.
    /// </summary>
    public class ConnectionStreamDictionary : IDisposable
    {
        private readonly ConcurrentDictionary<string, object> _connections = new ConcurrentDictionary<string, object>();

        public object this[string key]
        {
            get { object value; return _connections.TryGetValue(key, out value) ? value : null; }
            set { _connections[key] = value; }
        }

        public bool TryGetValue(string key, out object value)
        {
            return _connections.TryGetValue(key, out value);
        }

        public Socket GetSocketConnection(string hostName, int port, SocketProtocol protocol)
        {
            return this[SocketKey(hostName, port, protocol)] as Socket;
        }

        public void SetSocketConnection(string hostName, int port, SocketProtocol protocol, Socket socket)
        {
            this[SocketKey(hostName, port, protocol)] = socket;
        }

        public SerialPort GetSerialPortConnection(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, out string connectionString)
        {
            connectionString = SerialPortKey(portName, baudRate, parity, dataBits, stopBits);
            // Only a connection already held is handed out; on a miss the caller opens its own with the full port settings.
            return this[connectionString] as SerialPort;
        }

        public void SetSerialPortConnection(SerialPort port)
        {
            this[SerialPortKey(port.PortName, port.BaudRate, port.Parity, port.DataBits, port.StopBits)] = port;
        }

        /// <summary>Closes the connections the actions opened; the integration's own connection stays open.</summary>
        public void Dispose()
        {
            foreach (var entry in _connections)
            {
                if (entry.Key == "Integration Connection")
                    continue;
                object removed;
                if (_connections.TryRemove(entry.Key, out removed))
                {
                    var disposable = removed as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
            }
        }

        private static string SocketKey(string hostName, int port, SocketProtocol protocol)
        {
            return string.Format("{0}://{1}:{2}", protocol, (hostName ?? string.Empty).ToLowerInvariant(), port);
        }

        private static string SerialPortKey(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            return string.Format("{0},{1},{2},{3},{4}", portName, baudRate, parity, dataBits, stopBits);
        }
    }
}
