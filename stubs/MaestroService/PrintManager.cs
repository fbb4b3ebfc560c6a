// Stand-in for the Maestro service that runs on each computer (not in this tree): a plain host that
// answers the program's print-manager calls over .NET Remoting with this machine's data set (the
// computer, its installed printers, the peers added to it, the inventory), raises events through the
// event router, and records the print scripts and updates sent to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using EventSystem.Router;
using Maestro.Library;
using Maestro.Library.Networking;
using Seagull.Framework.Utility;

namespace MaestroService
{
    public class PrintManager : MarshalByRefObject, IPrintManager
    {
        private static readonly string[] InventoryTables = { "ItemDefinition", "ItemType", "ItemInventory", "ItemAssociation", "ItemLocation" };
        private readonly NetworkDataSet _data = new NetworkDataSet();
        private readonly List<NetworkDataSet.EventsRow> _newEvents = new List<NetworkDataSet.EventsRow>();
        private readonly EventRouter _router = new EventRouter();
        private readonly string _dataFolder;
        private readonly string _computerName;

        public PrintManager(string dataFolder)
        {
            _dataFolder = dataFolder;
            Directory.CreateDirectory(Path.Combine(_dataFolder, "Scripts"));
            _computerName = Dns.GetHostName().ToUpperInvariant();
            _data.Computers.AddComputersRow(PrinterUtility.GetLocalComputerGuid(), _computerName, AddressOf(_computerName),
                PeerStatus.ServiceRunning.ToString(), "1.0", DateTime.UtcNow, null, DateTime.UtcNow.Ticks);
            AddInstalledPrinters(_data.Computers[0]);
            if (File.Exists(InventoryFile))
                _data.ReadXml(InventoryFile, XmlReadMode.IgnoreSchema);
            _data.AcceptChanges();
            _router.MessagesAssembly = typeof(NetworkDataSet).Assembly;
            _router.OnEventReceived += (sender, e) => AddEvent(e.EventData);
        }

        /// <summary>
        /// The scripts received, in order, as their files hold them.
        /// </summary>
        public List<string> Scripts { get; } = new List<string>();

        /// <summary>
        /// The updates received, one line each: the kind and the rows of each table.
        /// </summary>
        public List<string> Updates { get; } = new List<string>();

        private string InventoryFile
        {
            get { return Path.Combine(_dataFolder, "Inventory.xml"); }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public string GetNetworkDataSet()
        {
            lock (_data)
            {
                NetworkDataSet answer = (NetworkDataSet)_data.Copy();
                answer.Events.Clear();
                foreach (NetworkDataSet.EventsRow row in _newEvents)
                    answer.Events.LoadDataRow(row.ItemArray, true);
                _newEvents.Clear();
                return PrintManagerProxy.ToXml(answer);
            }
        }

        public StringDictionary ExecutePrintScript(string script, bool returnOutput)
        {
            string file;
            lock (_data)
            {
                Scripts.Add(script);
                file = Path.Combine(_dataFolder, "Scripts", string.Format("{0:D4}.xml", Scripts.Count));
            }
            File.WriteAllText(file, script);
            new XmlDocument().LoadXml(script);
            RouteEvent(301, "<Event><Computer Name=\"" + _computerName + "\"/></Event>");
            StringDictionary output = new StringDictionary();
            output["ScriptFile"] = file;
            return returnOutput ? output : null;
        }

        public void AddPeers(StringCollection computerNames)
        {
            lock (_data)
            {
                foreach (string name in computerNames)
                {
                    string guid = GuidOf(name);
                    NetworkDataSet.DeletedComputersRow deleted = _data.DeletedComputers.FindByComputerGuid(guid);
                    if (deleted != null)
                        _data.DeletedComputers.RemoveDeletedComputersRow(deleted);
                    if (_data.Computers.FindByComputerGuid(guid) == null)
                        _data.Computers.AddComputersRow(guid, name.ToUpperInvariant(), AddressOf(name),
                            (IsServiceAt(name) ? PeerStatus.ServiceRunning : PeerStatus.Offline).ToString(), "1.0", DateTime.UtcNow, null, DateTime.UtcNow.Ticks);
                }
                _data.AcceptChanges();
            }
        }

        public void ForgetPeers(StringCollection computerGuids)
        {
            lock (_data)
            {
                foreach (string guid in computerGuids)
                {
                    NetworkDataSet.ComputersRow row = _data.Computers.FindByComputerGuid(guid);
                    if (row == null)
                        continue;
                    _data.Computers.RemoveComputersRow(row);
                    if (_data.DeletedComputers.FindByComputerGuid(guid) == null)
                        _data.DeletedComputers.AddDeletedComputersRow(guid);
                }
                _data.AcceptChanges();
            }
        }

        /// <summary>
        /// Takes the inventory changes the program sends, keeps them in the inventory file and records them.
        /// </summary>
        public void UpdateNetworkDataSet(string updatesXml, NetworkDataType dataType, Hashtable properties)
        {
            DataSet updates = PrintManagerProxy.FromXml(updatesXml);
            lock (_data)
            {
                StringBuilder record = new StringBuilder(dataType.ToString());
                foreach (string tableName in InventoryTables)
                {
                    DataTable table = updates.Tables[tableName];
                    if (table == null || table.Rows.Count == 0)
                        continue;
                    record.AppendFormat(" {0}={1}", tableName, table.Rows.Count);
                    foreach (DataRow row in table.Rows)
                        if (row.RowState != DataRowState.Deleted)
                            _data.Tables[tableName].LoadDataRow(row.ItemArray, LoadOption.Upsert);
                }
                _data.AcceptChanges();
                Updates.Add(record.ToString());
                File.AppendAllText(Path.Combine(_dataFolder, "Updates.log"), DateTime.Now.ToString("s") + " " + record + Environment.NewLine);
                DataSet inventory = new DataSet(_data.DataSetName);
                foreach (string tableName in InventoryTables)
                    inventory.Tables.Add(_data.Tables[tableName].Copy());
                inventory.WriteXml(InventoryFile);
            }
        }

        public void RouteEvent(int messageID, string contextXml)
        {
            _router.Event(messageID, Encoding.UTF8.GetBytes(contextXml));
        }

        private void AddEvent(EventData eventData)
        {
            lock (_data)
            {
                NetworkDataSet.EventsRow row = _data.Events.NewEventsRow();
                row.EventGuid = Guid.NewGuid().ToString("B");
                int messageID;
                row.MessageID = int.TryParse(eventData.GetProperty("Message.ID"), out messageID) ? messageID : 0;
                row.Severity = eventData.Severity;
                row.Category = eventData.GetProperty("Category.ID");
                row.Message = eventData.Message;
                row.ComputerName = eventData.GetProperty("Computer.Name");
                if (row.ComputerName.Length == 0)
                    row.ComputerName = _computerName;
                row.PrinterName = eventData.GetProperty("Printer.Name");
                row.UtcTimestamp = DateTime.UtcNow;
                row.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                _newEvents.Add(row);
            }
        }

        private void AddInstalledPrinters(NetworkDataSet.ComputersRow computer)
        {
            try
            {
                foreach (string printer in PrinterSettings.InstalledPrinters)
                    _data.Printers.AddPrintersRow(GuidOf(computer.ComputerName + "\\" + printer), computer, computer.ComputerName,
                        printer, printer, DateTime.UtcNow.Ticks);
            }
            catch (Exception)
            {
                // No print system on this computer: it lists no printers.
            }
        }

        private static string GuidOf(string name)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name.ToUpperInvariant()))).ToString("B");
        }

        private static string AddressOf(string name)
        {
            try
            {
                foreach (IPAddress address in Dns.GetHostAddresses(name))
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                        return address.ToString();
            }
            catch (SocketException)
            {
            }
            return null;
        }

        private static bool IsServiceAt(string name)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                    return client.ConnectAsync(name, GlobalSettings.ServicePort).Wait(2000) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
