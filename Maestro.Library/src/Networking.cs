using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Seagull.Security;

namespace Maestro.Library.Networking
{
    /// <summary>
    /// The state of a computer as its service reports it (the Computers table's Status column holds the name).
    /// </summary>
    public enum PeerStatus
    {
        Unknown,
        Scanning,
        DataLoading,
        Online,
        Offline,
        Error,
        ServiceRunning,
        ServiceStopped
    }

    /// <summary>
    /// The kind of data an update carries to a service.
    /// </summary>
    public enum NetworkDataType
    {
        All,
        Computers,
        Printers,
        Jobs,
        Events,
        ItemDefinition
    }

    public static class SecurityConstants
    {
        public const SecurityPermission PermissionModifyInventory = SecurityPermission.PrinterMaestro_ModifyInventoryItems;
    }

    /// <summary>
    /// Settings shared by the program and the service (application configuration, appSettings).
    /// </summary>
    public static class GlobalSettings
    {
        public static int MaximumConnectionsPerSecond
        {
            get { return ReadInt("MaximumConnectionsPerSecond", 10); }
        }

        /// <summary>
        /// The TCP port on which each computer's service listens.
        /// </summary>
        public static int ServicePort
        {
            get { return ReadInt("MaestroServicePort", 7326); }
        }

        private static int ReadInt(string key, int defaultValue)
        {
            int value;
            return int.TryParse(ConfigurationManager.AppSettings[key], out value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// An event raised by the program, sent to the event router (message ID and its context XML).
    /// </summary>
    [Serializable]
    public class EventMessage
    {
        public EventMessage(int messageID, string contextXml)
        {
            MessageID = messageID;
            ContextXml = contextXml;
        }

        public int MessageID { get; private set; }
        public string ContextXml { get; private set; }
    }

    /// <summary>
    /// What each computer's service offers to the program over the network. Data sets travel as their
    /// XML (schema included).
    /// </summary>
    public interface IPrintManager
    {
        string GetNetworkDataSet();
        StringDictionary ExecutePrintScript(string script, bool returnOutput);
        void ForgetPeers(StringCollection computerGuids);
        void AddPeers(StringCollection computerNames);
        void UpdateNetworkDataSet(string updates, NetworkDataType dataType, Hashtable properties);
        void RouteEvent(int messageID, string contextXml);
    }

    /// <summary>
    /// Client of a computer's service, reached by .NET Remoting over TCP at GlobalSettings.ServicePort.
    /// </summary>
    public class PrintManagerProxy
    {
        public const string ObjectUri = "PrintManager";
        private static readonly Dictionary<string, string> _ipAddresses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly IPrintManager _printManager;
        private readonly string _host;

        public PrintManagerProxy(string host)
        {
            lock (_ipAddresses)
            {
                // Another library of the program may have registered the TCP channel already.
                if (ChannelServices.GetChannel("tcp") == null)
                    ChannelServices.RegisterChannel(new TcpClientChannel(), false);
                string ip;
                _host = _ipAddresses.TryGetValue(host, out ip) ? ip : host;
            }
            string url = string.Format("tcp://{0}:{1}/{2}", _host, GlobalSettings.ServicePort, ObjectUri);
            _printManager = (IPrintManager)Activator.GetObject(typeof(IPrintManager), url);
        }

        /// <summary>
        /// Keeps the addresses the local service reports for each computer, so a computer behind a NAT
        /// is reached at the address the service knows.
        /// </summary>
        public static void UpdateIpAddressTable(NetworkDataSet networkDataSet)
        {
            lock (_ipAddresses)
            {
                foreach (NetworkDataSet.ComputersRow row in networkDataSet.Computers.Rows)
                {
                    if (!row.IsComputerNameNull() && !row.IsIpAddressNull())
                        _ipAddresses[row.ComputerName] = row.IpAddress;
                }
            }
        }

        public DataSet GetNetworkDataSet()
        {
            return FromXml(Call(() => _printManager.GetNetworkDataSet()));
        }

        public static string ToXml(DataSet dataSet)
        {
            using (System.IO.StringWriter writer = new System.IO.StringWriter())
            {
                dataSet.WriteXml(writer, XmlWriteMode.WriteSchema);
                return writer.ToString();
            }
        }

        public static NetworkDataSet FromXml(string xml)
        {
            NetworkDataSet dataSet = new NetworkDataSet();
            using (System.IO.StringReader reader = new System.IO.StringReader(xml))
                dataSet.ReadXml(reader, XmlReadMode.IgnoreSchema);
            return dataSet;
        }

        public void ExecutePrintScript(string script)
        {
            Call(() => _printManager.ExecutePrintScript(script, false));
        }

        public void ExecutePrintScript(string script, ref StringDictionary scriptOutput)
        {
            StringDictionary output = Call(() => _printManager.ExecutePrintScript(script, true));
            if (output != null)
                scriptOutput = output;
        }

        public void ForgetPeers(StringCollection computerGuids)
        {
            Call(() => { _printManager.ForgetPeers(computerGuids); return true; });
        }

        public void AddPeers(StringCollection computerNames)
        {
            Call(() => { _printManager.AddPeers(computerNames); return true; });
        }

        public void UpdateNetworkDataSet(DataSet updates, NetworkDataType dataType, Hashtable properties)
        {
            string xml = ToXml(updates);
            Call(() => { _printManager.UpdateNetworkDataSet(xml, dataType, properties); return true; });
        }

        /// <summary>
        /// Hands an event to the service's event router.
        /// </summary>
        public void RouteEvent(int messageID, string contextXml)
        {
            Call(() => { _printManager.RouteEvent(messageID, contextXml); return true; });
        }

        private T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (System.Net.Sockets.SocketException exception)
            {
                throw new ConnectException(string.Format("Cannot connect to the service on {0}.", _host), exception);
            }
            catch (System.Runtime.Remoting.RemotingException exception)
            {
                throw new ConnectException(string.Format("Cannot connect to the service on {0}.", _host), exception);
            }
        }
    }

    /// <summary>
    /// A computer whose service the program queries, with its query bookkeeping and its own data store.
    /// </summary>
    public class NetworkPeer
    {
        private readonly NetworkDataSetForMaestroApp _networkDataSet = new NetworkDataSetForMaestroApp();

        public NetworkPeer(string name, string ip) : this(name, ip, false)
        {
        }

        public NetworkPeer(string name, string ip, bool isLocal)
        {
            Name = name;
            IP = ip;
            IsLocal = isLocal;
            PeerStatus = PeerStatus.Unknown;
            ResetTimestamp();
        }

        public string Name { get; set; }
        public string IP { get; set; }
        public bool IsLocal { get; private set; }
        public bool CanQuery { get; set; }
        public bool QueryRunning { get; set; }
        public PeerStatus PeerStatus { get; set; }
        public DateTime Timestamp { get; set; }
        public DateTime LastResponseTimeUpdatedAt { get; set; }
        public DateTime PreviousQueryCompletionTime { get; set; }

        public NetworkDataSetForMaestroApp NetworkDataSet
        {
            get { return _networkDataSet; }
        }

        public void ResetTimestamp()
        {
            Timestamp = DateTime.MinValue;
        }

        /// <summary>
        /// Asks the peer's service for its data set (the local peer by its own name, others by address).
        /// </summary>
        public DataSet GetNetworkDataSet()
        {
            return new PrintManagerProxy(IsLocal || string.IsNullOrEmpty(IP) ? Name : IP).GetNetworkDataSet();
        }
    }

    /// <summary>
    /// The state of the service's failover-cluster resource, read once. Clusters are a Windows host
    /// service; where there is none the resource is never online.
    /// </summary>
    public class ClusterSnapshot : IDisposable
    {
        public bool ResourceOnline { get; private set; }
        public string ClusterName { get; private set; }
        public string ClusterGuid { get; private set; }

        public void Dispose()
        {
        }
    }
}
