using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Seagull.Framework.XML;
using Seagull.Security;
using Licensing = BusinessLogic.Shared.Licensing;
using Maestro.Library;
using Maestro.Library.Networking;
using Maestro.Library.Scripting;
using Maestro.Application.Computers;
using Maestro.Application.Configuration;
using Maestro.Application.Drawing;
using Maestro.Application.Events;
using Maestro.Application.Inventory;
using Maestro.Application.PrintScripts;

namespace Maestro.Application
{
    /// <summary>
    /// The main window: the computers and their printers on the left; the Events, Recent Jobs and
    /// Inventory panes on the right. The collector fills each computer's store from its service; a
    /// timer hands what arrived to DataManager, InventoryManager and the panes.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// What is selected in the window, for the panes and dialogs.
        /// </summary>
        public class SelectionInformation
        {
            public string SelectedEvent { get; set; }
        }

        private const int MergeInterval = 1000;

        private static MainForm _instance;
        private static readonly SelectionInformation _information = new SelectionInformation();

        private readonly Dictionary<string, NetworkPeer> _networkPeerList = new Dictionary<string, NetworkPeer>();
        private readonly ReaderWriterLock _networkPeerListLock = new ReaderWriterLock();
        private readonly HashSet<MessageID> _noticesShown = new HashSet<MessageID>();
        private NetworkDataCollector _collector;
        private readonly System.Windows.Forms.Timer _mergeTimer = new System.Windows.Forms.Timer();

        private readonly TreeView computersTree = new TreeView();
        private readonly TabControl panes = new TabControl();
        private readonly EventsPane eventsPane;
        private readonly ListView recentJobsList = new ListView();
        private readonly ListView inventoryList = new ListView();
        private readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();
        private readonly MenuStrip menu = new MenuStrip();
        private ToolStripMenuItem inventoryMenu;

        public MainForm()
        {
            _instance = this;
            Text = Identity.Product.Name;
            Size = new Size(1000, 640);
            Icon = ImageManager.GetIcon(ImageManager.Images.Computer);

            eventsPane = new EventsPane { Dock = DockStyle.Fill };
            InitializeMenu();
            InitializeLayout();

            _mergeTimer.Interval = MergeInterval;
            _mergeTimer.Tick += (sender, e) => MergeNetworkData();
            Load += (sender, e) => StartCollector();
            FormClosing += (sender, e) => Shutdown();
        }

        public static MainForm Instance
        {
            get { return _instance; }
        }

        public static SelectionInformation Information
        {
            get { return _information; }
        }

        /// <summary>
        /// Whether the current user holds a permission of the security settings.
        /// </summary>
        public static bool HasPermission(SecurityPermission permission)
        {
            return SecurityManager.Instance.HasPermission(permission);
        }

        #region Layout

        private void InitializeMenu()
        {
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());

            ToolStripMenuItem computers = new ToolStripMenuItem("&Computers");
            computers.DropDownItems.Add("&Add Computers...", null, (s, e) => Actions.AddComputers());
            computers.DropDownItems.Add("&Remove Computers", null, (s, e) => RemoveSelectedComputers());
            computers.DropDownItems.Add("Send &Print Script...", null, (s, e) => SendPrintScript());

            inventoryMenu = new ToolStripMenuItem("&Inventory");
            inventoryMenu.DropDownItems.Add("&New Item...", null, (s, e) => NewItem());
            inventoryMenu.DropDownItems.Add("Item &Properties...", null, (s, e) => EditItem(SelectedItemGuid));
            inventoryMenu.DropDownItems.Add("&Receive by Part Number...", null, (s, e) => ShowDialog(new ReceiveItemByPartNumberForm()));
            inventoryMenu.DropDownItems.Add("&Use Item...", null, (s, e) => UseItem(SelectedItemGuid));
            inventoryMenu.DropDownItems.Add("&Delete Item", null, (s, e) => DeleteItem(SelectedItemGuid));
            inventoryMenu.DropDownItems.Add("Define &Types...", null, (s, e) => ShowDialog(new DefineTypesForm()));
            inventoryMenu.DropDownItems.Add(new ToolStripSeparator());
            inventoryMenu.DropDownItems.Add("&Export...", null, (s, e) => ExportInventory());
            inventoryMenu.DropDownItems.Add("&Import...", null, (s, e) => ImportInventory());
            inventoryMenu.DropDownItems.Add("Re&set to Defaults", null, (s, e) => ResetInventory());

            ToolStripMenuItem tools = new ToolStripMenuItem("&Tools");
            tools.DropDownItems.Add("&Event Filter...", null, (s, e) => FilterEvents());
            tools.DropDownItems.Add("&Database Setup...", null, (s, e) => ShowDialog(new DatabaseSetupForm()));
            tools.DropDownItems.Add("&Cluster Setup...", null, (s, e) => ShowClusterSetup());
            tools.DropDownItems.Add("&License Testing...", null, (s, e) => ShowDialog(new LicenseTestingForm()));

            ToolStripMenuItem help = new ToolStripMenuItem("&Help");
            help.DropDownItems.Add("&Contents", null, (s, e) => HelpUtility.ShowTopic("MainForm.html"));

            menu.Items.AddRange(new ToolStripItem[] { file, computers, inventoryMenu, tools, help });
            MainMenuStrip = menu;
        }

        private void InitializeLayout()
        {
            computersTree.Dock = DockStyle.Fill;
            computersTree.ContextMenuStrip = ComputerMenu();
            computersTree.NodeMouseClick += (s, e) => computersTree.SelectedNode = e.Node;
            computersTree.ImageList = ImageManager.SmallImageList;
            computersTree.HideSelection = false;

            TabPage eventsPage = new TabPage("Events");
            eventsPage.Controls.Add(eventsPane);
            panes.TabPages.Add(eventsPage);
            panes.TabPages.Add(LicensedPage("Recent Jobs", recentJobsList, Licensing.MaestroFeature.RecentJobsPane,
                "Document", "Printer", "Computer", "Status"));
            panes.TabPages.Add(LicensedPage("Inventory", inventoryList, Licensing.MaestroFeature.Inventory,
                "Description", "Type", "Part Number", "In Stock"));
            panes.Dock = DockStyle.Fill;
            inventoryList.DoubleClick += (s, e) => EditItem(SelectedItemGuid);
            inventoryMenu.Enabled = Licensing.IsFeatureLicensed(Licensing.MaestroFeature.Inventory);

            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            Load += (s, e) => split.SplitterDistance = 260;
            split.Panel1.Controls.Add(computersTree);
            split.Panel2.Controls.Add(panes);

            StatusStrip status = new StatusStrip();
            status.Items.Add(statusLabel);

            Controls.Add(split);
            Controls.Add(status);
            Controls.Add(menu);
        }

        /// <summary>
        /// The computer actions, each offered when its check allows it for the selected computer.
        /// </summary>
        private ContextMenuStrip ComputerMenu()
        {
            ContextMenuStrip computerMenu = new ContextMenuStrip();
            Action<string, Func<List<string>, bool>, Action<List<string>>> add = (text, allowed, action) =>
            {
                ToolStripItem item = computerMenu.Items.Add(text, null, (s, e) => RunAction(action));
                item.Tag = allowed;
            };
            add("Add Computers...", Actions.AddComputersAllowed, guids => Actions.AddComputers());
            add("Remove Computer", Actions.RemoveComputerAllowed, guids => RemoveSelectedComputers());
            add("Server Properties", Actions.ServerPropertiesAllowed, Actions.ServerProperties);
            add("Printers Folder", Actions.OpenPrintersFolderAllowed, Actions.OpenPrintersFolder);
            add("Add Printer...", Actions.AddPrinterWizardAllowed, Actions.AddPrinterWizard);
            add("Add Driver...", Actions.AddDriverWizardAllowed, Actions.AddDriverWizard);
            add("Manage Computer", Actions.ManageComputerAllowed, Actions.ManageComputer);
            add("Remote Desktop", Actions.RemoteDesktopAllowed, Actions.RemoteDesktop);
            computerMenu.Opening += (s, e) =>
            {
                foreach (ToolStripItem item in computerMenu.Items)
                    item.Enabled = ((Func<List<string>, bool>)item.Tag)(SelectedComputerGuids);
            };
            return computerMenu;
        }

        /// <summary>
        /// Actions that start Windows tools report, where the tool is missing, what starting it reported.
        /// </summary>
        private void RunAction(Action<List<string>> action)
        {
            try
            {
                action(SelectedComputerGuids);
            }
            catch (Exception exception)
            {
                MessageUtility.Error(exception.Message);
            }
        }

        /// <summary>
        /// A pane that needs a licensed feature; without the licence it says so instead.
        /// </summary>
        private static TabPage LicensedPage(string title, ListView list, Licensing.MaestroFeature feature, params string[] columns)
        {
            TabPage page = new TabPage(title);
            if (Licensing.IsFeatureLicensed(feature))
            {
                list.View = View.Details;
                list.FullRowSelect = true;
                list.Dock = DockStyle.Fill;
                foreach (string column in columns)
                    list.Columns.Add(column, 150);
                page.Controls.Add(list);
            }
            else
            {
                page.Controls.Add(new Label { Text = "The " + title + " pane is not licensed.", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            }
            return page;
        }

        #endregion

        #region Network data

        private void StartCollector()
        {
            try
            {
                using (ClusterSnapshot clusterSnapshot = new ClusterSnapshot())
                    _collector = new NetworkDataCollector(_networkPeerList, _networkPeerListLock, clusterSnapshot);
            }
            catch (Exception exception)
            {
                MessageUtility.Notify(exception.Message, MessageID.ServiceNotRunning);
            }
            _mergeTimer.Start();
        }

        private void Shutdown()
        {
            _mergeTimer.Stop();
            if (_collector != null)
                _collector.Shutdown();
        }

        /// <summary>
        /// Takes what each computer's store received since the last tick, hands it to DataManager and
        /// InventoryManager, and shows it.
        /// </summary>
        public void MergeNetworkData()
        {
            List<NetworkPeer> peers = new List<NetworkPeer>();
            _networkPeerListLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                peers.AddRange(_networkPeerList.Values);
            }
            finally
            {
                _networkPeerListLock.ReleaseReaderLock();
            }

            bool changed = false;
            foreach (NetworkPeer peer in new HashSet<NetworkPeer>(peers))
            {
                NetworkDataSet received;
                NetworkDataSetForMaestroApp store = peer.NetworkDataSet;
                lock (store)
                {
                    if (!HasRows(store))
                        continue;
                    received = new NetworkDataSet();
                    received.MergeExternal(store);
                    store.Clear();
                }
                List<string> onlineChanged, deletedPrinters, deletedJobs;
                DataManager.Instance.UpdateData(received, out onlineChanged, out deletedPrinters, out deletedJobs);
                InventoryManager.Instance.UpdateData(received);
                eventsPane.UpdateView(received);
                changed = true;
            }
            if (changed)
                UpdateViews();
        }

        private static bool HasRows(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
                if (table.Rows.Count > 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Redraws the computers tree (with printers where that pane is licensed) and the inventory and recent jobs lists.
        /// </summary>
        public void UpdateViews()
        {
            NetworkDataSet data = DataManager.Instance.Data;
            bool printersLicensed = Licensing.IsFeatureLicensed(Licensing.MaestroFeature.PrintersPane);
            string selected = computersTree.SelectedNode == null ? null : computersTree.SelectedNode.Name;
            computersTree.BeginUpdate();
            computersTree.Nodes.Clear();
            foreach (NetworkDataSet.ComputersRow computer in data.Computers.Select("", "ComputerName"))
            {
                TreeNode node = computersTree.Nodes.Add(computer.ComputerGuid, computer.ComputerName + " (" + computer.Status + ")", 1, 1);
                node.Tag = computer.ComputerGuid;
                if (!printersLicensed)
                    continue;
                foreach (NetworkDataSet.PrintersRow printer in data.FindPrinters(computer.ComputerGuid))
                    node.Nodes.Add(printer.PrinterGuid, printer.PrinterName, 4, 4).Tag = printer.PrinterGuid;
            }
            computersTree.ExpandAll();
            computersTree.EndUpdate();
            // The user's selection outlives the rebuild: the node of the same key is selected again.
            TreeNode[] reselected = selected == null ? new TreeNode[0] : computersTree.Nodes.Find(selected, true);
            if (reselected.Length > 0)
                computersTree.SelectedNode = reselected[0];

            if (Licensing.IsFeatureLicensed(Licensing.MaestroFeature.Inventory))
            {
                inventoryList.Items.Clear();
                foreach (NetworkDataSet.ItemDefinitionRow item in InventoryManager.Instance.GetAllItemDefinitionRows())
                {
                    int quantity;
                    InventoryManager.Instance.GetTotalQuantityInInventory(item.ItemGuid, out quantity);
                    ListViewItem listItem = inventoryList.Items.Add(item.IsDescriptionNull() ? "" : item.Description);
                    listItem.SubItems.Add(item.IsTypeNull() ? "" : item.Type);
                    listItem.SubItems.Add(item.IsPartNumberNull() ? "" : item.PartNumber);
                    listItem.SubItems.Add(quantity.ToString());
                    listItem.Tag = item.ItemGuid;
                }
            }
        }

        /// <summary>
        /// The computers the collector or the user removed leave the window and the peer list.
        /// </summary>
        public void RemoveComputers(List<string> computerGuids)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => RemoveComputers(computerGuids)));
                return;
            }
            DataManager.Instance.RemoveComputers(computerGuids);
            _networkPeerListLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                foreach (string guid in computerGuids)
                    _networkPeerList.Remove(guid);
            }
            finally
            {
                _networkPeerListLock.ReleaseWriterLock();
            }
            UpdateViews();
        }

        /// <summary>
        /// A computer came online or went offline: an information event in the Events pane.
        /// </summary>
        public void NotifyComputerInformationEvent(string computerName, string message)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => NotifyComputerInformationEvent(computerName, message)));
                return;
            }
            eventsPane.AddEvent("Information", "Computer", message, computerName, "");
            statusLabel.Text = message;
        }

        /// <summary>
        /// A notice goes to the status bar, and the first of each kind also to the Events pane as a warning.
        /// </summary>
        public void ShowNotice(string message, MessageID messageID)
        {
            statusLabel.Text = message;
            if (_noticesShown.Add(messageID))
                eventsPane.AddEvent("Warning", "Application", message, Program.ComputerName, "");
        }

        public EventsPane EventsPane
        {
            get { return eventsPane; }
        }

        #endregion

        #region Commands

        private List<string> SelectedComputerGuids
        {
            get
            {
                List<string> guids = new List<string>();
                TreeNode node = computersTree.SelectedNode;
                while (node != null && node.Parent != null)
                    node = node.Parent;
                if (node != null)
                    guids.Add((string)node.Tag);
                return guids;
            }
        }

        private string SelectedItemGuid
        {
            get { return inventoryList.SelectedItems.Count == 0 ? null : (string)inventoryList.SelectedItems[0].Tag; }
        }

        private void ShowDialog(Form form)
        {
            using (form)
                form.ShowDialog(this);
            UpdateViews();
        }

        private void RemoveSelectedComputers()
        {
            List<string> guids = SelectedComputerGuids;
            if (!Actions.RemoveComputerAllowed(guids))
                return;
            if (Actions.RemoveComputer(guids) == DialogResult.Yes)
                RemoveComputers(guids);
        }

        /// <summary>
        /// Sends an XML print script to the selected computer, or to every running one, with the progress dialog;
        /// failures become events.
        /// </summary>
        private void SendPrintScript()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Print scripts (*.xml)|*.xml|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                List<string> computerNames = new List<string>();
                foreach (string guid in SelectedComputerGuids)
                    computerNames.Add(DataManager.Instance.FindComputer(guid).ComputerName);
                if (computerNames.Count == 0)
                    foreach (NetworkDataSet.ComputersRow computer in DataManager.Instance.Data.Computers)
                        if (computer.Status == PeerStatus.ServiceRunning.ToString())
                            computerNames.Add(computer.ComputerName);
                SendPrintScript(File.ReadAllText(dialog.FileName), computerNames);
            }
        }

        public PrintScriptResult[] SendPrintScript(string script, List<string> computerNames)
        {
            PrintScriptSender sender = new PrintScriptSender();
            foreach (string computerName in computerNames)
                sender.AddScript(computerName, new XScript(script), computerName);
            PrintScriptResult[] results = sender.Send();
            List<string> exceptions = new List<string>();
            foreach (PrintScriptResult result in results)
            {
                if (result.Exception == null)
                    eventsPane.AddEvent("Information", "Print Script", "The print script ran.", result.ComputerName, "");
                else
                    eventsPane.AddEvent("Error", "Print Script", result.Exception.Message, result.ComputerName, "");
            }
            return results;
        }

        private void FilterEvents()
        {
            using (EventsFilterForm form = new EventsFilterForm(DataManager.Instance.MessageResource, DataManager.Instance.GetEventFilterString(true)))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                    DataManager.Instance.SetEventFilterString(form.FilterString);
            }
        }

        private void ShowClusterSetup()
        {
            try
            {
                ShowDialog(new ClusterSetupForm());
            }
            catch (InvalidOperationException exception)
            {
                MessageUtility.Error(exception.Message);
            }
        }

        private void NewItem()
        {
            // An item needs a type: without any, the types are defined first.
            if (!ItemPropertiesForm.HasItemTypes())
                ShowDialog(new DefineTypesForm());
            if (!ItemPropertiesForm.HasItemTypes())
                return;
            NetworkDataSet.ItemDefinitionRow row = InventoryManager.Instance.NewResourceRow();
            using (ItemPropertiesForm form = new ItemPropertiesForm { Item = row, CanModifyItem = true, CanModifyStoreroomLevels = true })
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    InventoryManager.Instance.AddItemDefinitionRow(row);
                    InventoryManager.Instance.ApplyInventoryChanges();
                }
            }
            UpdateViews();
        }

        private void EditItem(string itemGuid)
        {
            if (itemGuid == null)
                return;
            bool canModify = HasPermission(SecurityConstants.PermissionModifyInventory);
            using (ItemPropertiesForm form = new ItemPropertiesForm { Item = InventoryManager.Instance.FindItemDefinitionRow(itemGuid), CanModifyItem = canModify, CanModifyStoreroomLevels = canModify })
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                    InventoryManager.Instance.ApplyInventoryChanges();
            }
            UpdateViews();
        }

        private void UseItem(string itemGuid)
        {
            if (itemGuid == null)
                return;
            NetworkDataSet inventory = new NetworkDataSet();
            foreach (NetworkDataSet.ItemInventoryRow row in InventoryManager.Instance.FindItemInventoryRows(itemGuid))
                inventory.ItemInventory.ImportRow(row);
            using (UseItemForm form = new UseItemForm { ItemGuid = itemGuid, Inventory = inventory })
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    InventoryManager.Instance.LoadItemInventoryTable(inventory.ItemInventory);
                    InventoryManager.Instance.ApplyInventoryChanges();
                }
            }
            UpdateViews();
        }

        private void DeleteItem(string itemGuid)
        {
            if (itemGuid == null || !MessageUtility.Confirm(Properties.Resources.confirmDelete.Replace("{0}", InventoryManager.Instance.FindItemDefinitionRow(itemGuid).Description), MessageID.DeleteInventoryItem))
                return;
            InventoryManager.Instance.RemoveItem(itemGuid);
            InventoryManager.Instance.RemoveAssociationsByItemGuid(itemGuid);
            InventoryManager.Instance.RemoveItemInventoryRows(itemGuid);
            InventoryManager.Instance.ApplyInventoryChanges();
            UpdateViews();
        }

        private void ExportInventory()
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "XML files (*.xml)|*.xml" })
            {
                XmlDocument document = InventoryManager.Instance.GetXml_ItemDefinitions();
                if (document != null && dialog.ShowDialog(this) == DialogResult.OK)
                    document.Save(dialog.FileName);
            }
        }

        private void ImportInventory()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "XML files (*.xml)|*.xml" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                XmlDocument document = new SafeXmlDocument();
                document.Load(dialog.FileName);
                InventoryManager.Instance.SetXml_ItemDefinitions(document);
            }
            UpdateViews();
        }

        private void ResetInventory()
        {
            if (MessageUtility.Confirm("Reset the inventory to its defaults?", MessageID.ResetSettings))
                InventoryManager.Instance.ResetToDefaults();
            UpdateViews();
        }

        #endregion
    }
}
