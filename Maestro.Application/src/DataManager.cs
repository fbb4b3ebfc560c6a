/*
 * Keeps one shared in-memory NetworkDataSet of computers, printers, jobs and events, plus a second
 * NetworkDataSet that receives finished jobs, and merges incoming NetworkDataSet snapshots into
 * the first through UpdateData. Each snapshot is applied in a fixed order: printer and computer
 * deletions, then events, computers, printers and jobs, because later steps look up rows that
 * earlier steps add, remove or rename. A sorted array of event message IDs, read from an XML
 * resource in a separately loaded message assembly, carries a parallel per-ID track flag. The
 * blocked IDs are saved to the registry and read back at construction, and incoming events are
 * filtered against those flags. Separate lock objects guard the events table, the recent-jobs data
 * set and the message flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Resources;
using System.Diagnostics;

using Microsoft.Win32;

using Seagull.Framework.Utility;
using Seagull.Framework.IO;
using Seagull.Framework.XML;
using Maestro.Shared;
using BusinessLogic.Shared;
using Maestro.Library;
using EventSystem.Configuration;

namespace Maestro.Application
{
    /// <summary>
    /// Shared through the static Instance property, but the constructor is public, so every extra
    /// instance loads the message assembly and reads the registry filter again.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// Thrown by GetServiceStartTime when no Computers row has the requested GUID; it carries
        /// no message or inner exception.
        /// </summary>
        public class DataNotFoundException : ApplicationException
        {
            public DataNotFoundException()
            {
            }
        }

        /// <summary>
        /// Comma-separated IDs used as the blocked list when the registry has no "Blocked Events"
        /// value, holds a non-string value, or cannot be read. Each entry goes through Int32.Parse,
        /// so every entry must be an integer.
        /// </summary>
        private const string DefaultBlockedMessageIDs = "209,210";

        /// <summary>
        /// Created the first time the class is used. The constructor loads an assembly from disk,
        /// so a failure there appears as a TypeInitializationException on the first access to
        /// Instance.
        /// </summary>
        private static readonly DataManager instance = new DataManager();
        /// <summary>
        /// Lock for the Events table of _dataSet, taken by the event update, count, remove, create
        /// and clear methods.
        /// </summary>
        private object _eventsReportSyncObject = new Object();
        /// <summary>
        /// Lock for _recentJobsDataSet, taken by its count, remove and clear methods.
        /// </summary>
        private object _recentJobsReportSyncObject = new Object();
        /// <summary>
        /// Master data set that every merge writes into and every Find method reads from. Data
        /// returns a copy of it, never this object.
        /// </summary>
        private NetworkDataSet _dataSet = new NetworkDataSet();
        /// <summary>
        /// Receives finalized jobs and their status rows when the RecentJobsPane feature is
        /// licensed. FindJob and FindJobStatus fall back to it when the master set has no match.
        /// </summary>
        private NetworkDataSet _recentJobsDataSet = new NetworkDataSet();

        /// <summary>
        /// Sorted ascending and kept index-aligned with _eventMessageTrackData, so a BinarySearch
        /// hit at index i selects flag i. Both arrays stay null when the resource has no Message
        /// elements. In that case TrackMessage returns true for every ID and GetEventFilterString
        /// returns an empty string.
        /// </summary>
        private int[] _eventMessageIDs = null;
        /// <summary>
        /// true means events with the matching message ID are kept, false means they are blocked.
        /// </summary>
        private bool[] _eventMessageTrackData = null;
        /// <summary>
        /// Held while GetEventFilterString and SetEventFilterString walk or rewrite the flags.
        /// </summary>
        private object _eventMessageSyncObject = new Object();
        private ResourceManager _messagesResx = null;
        /// <summary>
        /// Only stored and returned here; no method in this class reads it.
        /// </summary>
        private string _protocolVersion = null;

        public static DataManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// The resource base name is the first manifest resource name with ".resources" and
        /// anything after it removed, e.g. "X.Messages.resources" becomes "X.Messages". If the
        /// assembly has no manifest resources, indexing [0] throws. If the first name lacks
        /// ".resources", IndexOf returns -1 and Remove throws.
        /// </summary>
        public DataManager()
        {
            _dataSet.DataSetName = "Master NetworkDataSet";

            Assembly messageAssembly = Assembly.LoadFrom(Identity.Component.MessagePath);
            string[] assyOut = messageAssembly.GetManifestResourceNames();
            string ResxName = assyOut[0].Remove(assyOut[0].IndexOf(".resources"));
            _messagesResx = new ResourceManager(ResxName, messageAssembly);

            // Must run after _messagesResx is assigned, because it reads "Messages.Xml" through
            // that ResourceManager.
            InitializeEventMessageTrackingArrays();
        }

        public string ProtocolVersion
        {
            get
            {
                return _protocolVersion;
            }
            set
            {
                _protocolVersion = value;
            }
        }

        public ResourceManager MessageResource
        {
            get
            {
                return _messagesResx;
            }
        }

        /// <summary>
        /// Throws DataNotFoundException when the computer is unknown, so the MinValue default is
        /// never returned to a caller.
        /// </summary>
        public DateTime GetServiceStartTime(string computerGuid)
        {
            DateTime dateTime = DateTime.MinValue;
            NetworkDataSet.ComputersRow computersRow = _dataSet.Computers.FindByComputerGuid(computerGuid);
            if (computersRow != null)
            {
                dateTime = computersRow.ServiceStartTimeUTC;
            }
            else
            {
                throw new DataNotFoundException();
            }
            return dateTime;
        }

        /// <summary>
        /// Reads the "Messages.Xml" string resource and collects the ID attribute of every Message
        /// element at any depth, starting with each one tracked. If the resource is not a string,
        /// resourceString is null and LoadXml throws. A Message element without an ID attribute
        /// throws NullReferenceException, and a non-integer ID throws FormatException.
        /// </summary>
        private void InitializeEventMessageTrackingArrays()
        {
            string resourceString = _messagesResx.GetObject("Messages.Xml") as String;

            XmlDocument xmlDoc = new SafeXmlDocument();
            xmlDoc.LoadXml(resourceString);
            XmlNodeList xmlMessages = xmlDoc.GetElementsByTagName("Message");
            if (xmlMessages.Count > 0)
            {
                _eventMessageIDs = new int[xmlMessages.Count];
                _eventMessageTrackData = new bool[xmlMessages.Count];
                int iCount = 0;
                int messageID;
                foreach (XmlNode xmlMessage in xmlMessages)
                {
                    // Worked example: IDs read as 305, 12, 209 end up sorted as 12, 209, 305, and
                    // Array.Sort moves each flag together with its key.
                    messageID = Int32.Parse(xmlMessage.Attributes["ID"].InnerText);
                    _eventMessageIDs[iCount] = messageID;
                    _eventMessageTrackData[iCount++] = true;
                }

                // sort the array, so we can use a binary search when looking for a particular message ID
                Array.Sort(_eventMessageIDs, _eventMessageTrackData);

                // Must follow the sort, because LoadEventFilterString locates IDs with
                // Array.BinarySearch, which needs ascending order.
                LoadEventFilterString();
            }
        }

        /// <summary>
        /// Returns a comma-joined list in ascending ID order: tracked IDs when unblockedMessageIDs
        /// is true, blocked IDs when it is false. Example: with IDs 12, 209, 305 and only 209
        /// blocked, true gives "12,305" and false gives "209". The result is empty when the arrays
        /// are null or no flag matches.
        /// </summary>
        public string GetEventFilterString(bool unblockedMessageIDs)
        {
            string filterString = "";
            if (_eventMessageIDs != null)
            {
                int iCount = _eventMessageIDs.GetLength(0);
                lock (_eventMessageSyncObject)
                {
                    for (int i = 0; i < iCount; ++i)
                    {
                        if (unblockedMessageIDs)
                        {
                            if (_eventMessageTrackData[i])
                            {
                                if (filterString.Length > 0)
                                {
                                    filterString += ",";
                                }
                                filterString += _eventMessageIDs[i];
                            }
                        }
                        else
                        {
                            if (!_eventMessageTrackData[i])
                            {
                                if (filterString.Length > 0)
                                {
                                    filterString += ",";
                                }
                                filterString += _eventMessageIDs[i];
                            }
                        }
                    }
                }
            }
            return filterString;
        }

        /// <summary>
        /// The argument lists the IDs to track, not the ones to block. Every flag is cleared first,
        /// then each listed ID that exists is set, so an empty string blocks every message.
        /// Example: "12" against IDs 12, 209, 305 tracks only 12 and saves "209,305" as the blocked
        /// list. A null argument changes nothing and saves nothing. Unknown IDs are ignored. A
        /// non-integer entry throws FormatException out of the method, which skips the save.
        /// </summary>
        public void SetEventFilterString(string filterString)
        {
            if (_eventMessageIDs != null)
            {
                if (filterString != null)
                {
                    int iCount = _eventMessageIDs.GetLength(0);
                    lock (_eventMessageSyncObject)
                    {
                        for (int i = 0; i < iCount; ++i)
                        {
                            // Clearing every flag first means any ID missing from the argument
                            // ends up blocked.
                            _eventMessageTrackData[i] = false;
                        }

                        if (filterString.Length > 0)
                        {
                            String[] messageIDStrings = filterString.Split(',');
                            foreach (String messageIDString in messageIDStrings)
                            {
                                int messageID = Int32.Parse(messageIDString);

                                // search to see if we have a message with this ID
                                int index = Array.BinarySearch(_eventMessageIDs, messageID);
                                if (index >= 0)
                                {
                                    _eventMessageTrackData[index] = true;
                                }
                            }
                        }
                    }
                    // Runs after the lock is released. SaveEventFilterString calls
                    // GetEventFilterString(false), which takes the same lock itself.
                    SaveEventFilterString();
                }
            }
        }

        /// <summary>
        /// The registry value lists blocked IDs, and each one found in the sorted array has its
        /// flag cleared. A missing key, a read error or a non-string value falls back to
        /// DefaultBlockedMessageIDs. An existing but empty value blocks nothing. Parse errors are
        /// traced by the outer catch, and flags cleared before the failing entry stay cleared.
        /// </summary>
        private void LoadEventFilterString()
        {
            try
            {
                string filterString = null;
                try
                {
                    using (RegistryKey registryKey = RegistryUtility.OpenKeyReadOnly(Storage.Registry.RootName, @"UserRoot:Events\"))
                    {
                        if (registryKey != null)
                        {
                            filterString = registryKey.GetValue("Blocked Events", DefaultBlockedMessageIDs) as string;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (TraceControl.TraceLevelSwitch.TraceError)
                    {
                        Trace.TraceError("DataManager.LoadEventFilterString   Could not read event message filter from registry.  Exception message {0}\n", ex.Message);
                    }
                }

                // A null filter here covers three cases: a missing key, a value that is not a
                // string, and a read exception.
                if (filterString == null)
                {
                    filterString = DefaultBlockedMessageIDs;
                }

                if (filterString.Length > 0)
                {
                    String[] messageIDStrings = filterString.Split(',');

                    if (_eventMessageIDs != null)
                    {
                        foreach (String messageIDString in messageIDStrings)
                        {
                            int messageID = Int32.Parse(messageIDString);

                            // search to see if we have a message with this ID
                            int index = Array.BinarySearch(_eventMessageIDs, messageID);
                            if (index >= 0)
                            {
                                _eventMessageTrackData[index] = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (TraceControl.TraceLevelSwitch.TraceError)
                {
                    Trace.TraceError("DataManager.LoadEventFilterString   Exception message {0}\n", ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes the current blocked list, not the tracked list, to the same "Blocked Events"
        /// value that LoadEventFilterString reads, creating the key if needed. Failures are only
        /// traced.
        /// </summary>
        private void SaveEventFilterString()
        {
            try
            {
                using (RegistryKey registryKey = RegistryUtility.CreateKey(Storage.Registry.RootName, @"UserRoot:Events\"))
                {
                    if (registryKey != null)
                    {
                        registryKey.SetValue("Blocked Events", GetEventFilterString(false));
                    }
                }
            }
            catch (Exception ex)
            {
                if (TraceControl.TraceLevelSwitch.TraceError)
                {
                    Trace.TraceError("DataManager.SaveEventFilterString   Exception message {0}\n", ex.Message);
                }
            }
        }

        /// <summary>
        /// Merges one snapshot into the master set. The out lists stay null unless
        /// UpdateComputerData detects an online-status change or a restart, so callers must check
        /// for null. The incoming dataSet is changed as well: filtered events are removed from it
        /// and job rows are renamed or added to it. Any exception is traced and swallowed. The
        /// steps already run stay applied and the later steps are skipped.
        /// </summary>
        public void UpdateData(NetworkDataSet dataSet, out List<string> onlineStatusChangedComputerGuids, 
            out List<string> deletedPrinterGuids, out List<string> deletedJobGuids)
        {
            onlineStatusChangedComputerGuids = null;
            deletedPrinterGuids = null;
            deletedJobGuids = null;

            try
            {
                DeletePrinters(dataSet);
                DeleteComputers(dataSet);

                // Events are merged before computers, so TrackEvent sees the licensing and
                // view-filter state, not the snapshot's computer rows.
                UpdateEventsData(dataSet);

                UpdateComputerData(dataSet, out onlineStatusChangedComputerGuids, 
                    out deletedPrinterGuids, out deletedJobGuids);

                // Runs after UpdateComputerData so that a restarted computer's old printers are
                // gone before the snapshot's printers are loaded.
                UpdatePrinterData(dataSet);
                // Must follow UpdatePrinterData, which pushes renamed master job rows into the
                // incoming Jobs table for this step to load back.
                UpdateJobData(dataSet);
            }
            catch (Exception ex)
            {
                if (TraceControl.TraceLevelSwitch.TraceError)
                {
                    Trace.TraceError("DataManager.UpdateData   Exception message {0}\n", ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns a new detached row of outputNetworkDataSet.Computers holding a copy of the
        /// master values. It is not added to that table, so the caller must add it. Returns null
        /// when the GUID is unknown.
        /// </summary>
        public NetworkDataSet.ComputersRow GetComputersRow(string computerGuid, NetworkDataSet outputNetworkDataSet)
        {
            NetworkDataSet.ComputersRow dbRow = _dataSet.Computers.FindByComputerGuid(computerGuid);
            if (dbRow != null)
            {
                NetworkDataSet.ComputersRow outputRow = outputNetworkDataSet.Computers.NewComputersRow();
                outputRow.ItemArray = dbRow.ItemArray;
                return outputRow;
            }
            return null;
        }

        /// <summary>
        /// Cascades from each computer down through printers and jobs. Child rows are marked
        /// Deleted before their parents, and a single AcceptChanges at the end removes them all.
        /// The GetChildRows arrays are taken before any Delete, so marking rows inside the loops
        /// does not disturb iteration.
        /// </summary>
        public void RemoveComputers(List<string> computerGuids)
        {
            foreach (string computerGuid in computerGuids)
            {
                NetworkDataSet.ComputersRow computersRow = _dataSet.Computers.FindByComputerGuid(computerGuid);
                if (computersRow != null)
                {
                    // "Computers_Printers" and "Printers_Jobs" are relation names in
                    // NetworkDataSet and must match them exactly, or GetChildRows throws.
                    DataRow[] printersRows = computersRow.GetChildRows("Computers_Printers");
                    foreach (DataRow dataRow in printersRows)
                    {
                        NetworkDataSet.PrintersRow printersRow = (NetworkDataSet.PrintersRow)dataRow;

                        DataRow[] jobsRows = printersRow.GetChildRows("Printers_Jobs");
                        foreach (DataRow dataRow2 in jobsRows)
                        {
                            NetworkDataSet.JobsRow jobsRow = (NetworkDataSet.JobsRow)dataRow2;

                            NetworkDataSet.JobStatusRow jobStatusRow = _dataSet.JobStatus.FindByJobGuid(jobsRow.JobGuid);
                            if (jobStatusRow != null)
                            {
                                jobStatusRow.Delete();
                            }

                            jobsRow.Delete();
                        }

                        NetworkDataSet.PrinterStatusRow printerStatusRow = _dataSet.PrinterStatus.FindByPrinterGuid(printersRow.PrinterGuid);
                        if (printerStatusRow != null)
                        {
                            printerStatusRow.Delete();
                        }

                        NetworkDataSet.PrinterCapabilitiesRow printerCapabilitiesRow = _dataSet.PrinterCapabilities.FindByPrinterGuid(printersRow.PrinterGuid);
                        if (printerCapabilitiesRow != null)
                        {
                            printerCapabilitiesRow.Delete();
                        }

                        printersRow.Delete();
                    }

                    computersRow.Delete();
                }

                // Runs even when no Computers row was found, so an orphaned status row is still
                // removed.
                NetworkDataSet.ComputerStatusRow computerStatusRow = _dataSet.ComputerStatus.FindByComputerGuid(computerGuid);
                if (computerStatusRow != null)
                {
                    computerStatusRow.Delete();
                }
            }

            // Also commits any other pending added or modified rows in every table of the master
            // set, not only these deletions.
            _dataSet.AcceptChanges();
        }

        /// <summary>
        /// Removes only the Computers and ComputerStatus rows for each GUID listed in the
        /// snapshot's DeletedComputers table. Remove takes each row out at once instead of marking
        /// it Deleted.
        /// </summary>
        private void DeleteComputers(NetworkDataSet dataSet)
        {
            if (dataSet.DeletedComputers.Rows.Count == 0)
            {
                return;
            }

            NetworkDataSet.ComputersRow computersRow;
            NetworkDataSet.ComputerStatusRow computerStatusRow;

            foreach (NetworkDataSet.DeletedComputersRow deletedComputersRow in dataSet.DeletedComputers.Rows)
            {
                string computerGuid = deletedComputersRow.ComputerGuid;

                computersRow = _dataSet.Computers.FindByComputerGuid(computerGuid);
                computerStatusRow = _dataSet.ComputerStatus.FindByComputerGuid(computerGuid);

                if (computersRow != null)
                {
                    _dataSet.Computers.RemoveComputersRow(computersRow);
                }
                if (computerStatusRow != null)
                {
                    _dataSet.ComputerStatus.RemoveComputerStatusRow(computerStatusRow);
                }
            }

            // Commits pending changes in these two tables only.
            _dataSet.Computers.AcceptChanges();
            _dataSet.ComputerStatus.AcceptChanges();
        }

        /// <summary>
        /// Removes the Printers, PrinterStatus and PrinterCapabilities rows for each GUID in the
        /// snapshot's DeletedPrinters table. It runs before DeleteComputers in UpdateData.
        /// </summary>
        private void DeletePrinters(NetworkDataSet dataSet)
        {
            if (dataSet.DeletedPrinters.Rows.Count == 0)
            {
                return;
            }

            NetworkDataSet.PrintersRow printersRow;
            NetworkDataSet.PrinterStatusRow printerStatusRow;
            NetworkDataSet.PrinterCapabilitiesRow printerCapabilitiesRow;

            foreach (NetworkDataSet.DeletedPrintersRow deletedPrintersRow in dataSet.DeletedPrinters.Rows)
            {
                string printerGuid = deletedPrintersRow.PrinterGuid;

                printersRow = _dataSet.Printers.FindByPrinterGuid(printerGuid);
                printerStatusRow = _dataSet.PrinterStatus.FindByPrinterGuid(printerGuid);
                printerCapabilitiesRow = _dataSet.PrinterCapabilities.FindByPrinterGuid(printerGuid);

                if (printersRow != null)
                {
                    _dataSet.Printers.RemovePrintersRow(printersRow);
                }
                if (printerStatusRow != null)
                {
                    _dataSet.PrinterStatus.RemovePrinterStatusRow(printerStatusRow);
                }
                if (printerCapabilitiesRow != null)
                {
                    _dataSet.PrinterCapabilities.RemovePrinterCapabilitiesRow(printerCapabilitiesRow);
                }
            }

            _dataSet.Printers.AcceptChanges();
            _dataSet.PrinterStatus.AcceptChanges();
            _dataSet.PrinterCapabilities.AcceptChanges();
        }

        /// <summary>
        /// Adds each incoming event that passes TrackEvent and whose GUID is not yet in the master
        /// table. Every other incoming event is removed from the incoming set. An event already
        /// present is never updated by a later snapshot. The whole merge holds the events lock.
        /// </summary>
        private void UpdateEventsData(NetworkDataSet dataSet)
        {
            NetworkDataSet.EventsRow[] eventsRows;

            lock (_eventsReportSyncObject)
            {
                _dataSet.Events.BeginLoadData();

                // Select returns a snapshot array, so removing rows from the table inside the loop
                // does not disturb iteration.
                eventsRows = dataSet.Events.Select() as NetworkDataSet.EventsRow[];
                foreach (NetworkDataSet.EventsRow eventsRow in eventsRows)
                {
                    if (TrackEvent(eventsRow) && _dataSet.Events.FindByEventGuid(eventsRow.EventGuid) == null)
                    {
                        // With acceptChanges true the new row is committed at once, so it is never
                        // left in the Added state.
                        _dataSet.Events.LoadDataRow(eventsRow.ItemArray, true);
                    }
                    else
                    {
                        dataSet.Events.RemoveEventsRow(eventsRow);
                    }
                }

                // This removes the row from the passed in dataset
                // so we don't merge with an existing row
                dataSet.AcceptChanges();

                _dataSet.Events.EndLoadData();
            }
        }

        /// <summary>
        /// Compares each incoming computer with its master row. Service start times more than 100
        /// ms apart count as a restart. Otherwise a move into or out of "ServiceRunning" counts as
        /// an online-status toggle. A computer with no master row is neither. On a restart, the
        /// GUIDs of all its master printers and their jobs are reported, and those rows are
        /// removed. ComputerStatus rows are upserted afterwards.
        /// </summary>
        private void UpdateComputerData(NetworkDataSet dataSet, out List<string> onlineStatusChangedComputerGuids,
            out List<string> deletedPrinterGuids, out List<string> deletedJobGuids)
        {
            onlineStatusChangedComputerGuids = null;
            deletedPrinterGuids = null;
            deletedJobGuids = null;

            NetworkDataSet.ComputersRow[] computersRows = dataSet.Computers.Select() as NetworkDataSet.ComputersRow[];
            _dataSet.Computers.BeginLoadData();
            _dataSet.ComputerStatus.BeginLoadData();

            if (computersRows != null)
            {
                foreach (NetworkDataSet.ComputersRow computersRow in computersRows)
                {
                    NetworkDataSet.ComputersRow existingRow = _dataSet.Computers.FindByComputerGuid(computersRow.ComputerGuid);
                    bool computerRestarted = false;
                    bool onlineStatusToggled = false;
                    if (existingRow != null)
                    {
                        TimeSpan ts = computersRow.ServiceStartTimeUTC.Subtract(existingRow.ServiceStartTimeUTC);
                        double tsMillisec = Math.Abs(ts.TotalMilliseconds);
                        // Worked example: starts at 10:00:00.000 and 10:00:00.050 differ by 50 ms
                        // and are not a restart, while 10:00:00.000 and 10:05:00.000 are.
                        computerRestarted = tsMillisec > 100.0;

                        if (!computerRestarted)
                        {
                            // A toggle is reported only when exactly one side is "ServiceRunning".
                            // Running to any other status toggles, and two different non-running
                            // statuses do not.
                            if (computersRow.Status == "ServiceRunning")
                            {
                                onlineStatusToggled = (existingRow.Status != "ServiceRunning");
                            }
                            else
                            {
                                if (existingRow.Status == "ServiceRunning")
                                {
                                    onlineStatusToggled = (computersRow.Status != "ServiceRunning");
                                }
                            }
                        }
                    }

                    if (onlineStatusToggled)
                    {
                        if (onlineStatusChangedComputerGuids == null)
                        {
                            onlineStatusChangedComputerGuids = new List<string>();
                        }
                        onlineStatusChangedComputerGuids.Add(computersRow.ComputerGuid);
                    }

                    // The upsert comes before the restart handling, and itemRow is the master row,
                    // so GetPrintersRows returns the printers held before this snapshot. The
                    // snapshot's own printers are loaded later by UpdatePrinterData.
                    NetworkDataSet.ComputersRow itemRow = _dataSet.Computers.LoadDataRow(computersRow.ItemArray, true) as NetworkDataSet.ComputersRow;
                    if (computerRestarted)
                    {
                        if (deletedPrinterGuids == null)
                        {
                            deletedPrinterGuids = new List<string>();
                        }
                        if (deletedJobGuids == null)
                        {
                            deletedJobGuids = new List<string>();
                        }

                        NetworkDataSet.PrintersRow[] printerRows = itemRow.GetPrintersRows();
                        foreach (NetworkDataSet.PrintersRow printerRow in printerRows)
                        {
                            deletedPrinterGuids.Add(printerRow.PrinterGuid);
                            NetworkDataSet.JobsRow[] jobRows = printerRow.GetJobsRows();
                            foreach (NetworkDataSet.JobsRow jobRow in jobRows)
                            {
                                deletedJobGuids.Add(jobRow.JobGuid);
                                // Indexing [0] requires each job to have a JobStatus row. If it
                                // has none, the IndexOutOfRangeException ends the whole update
                                // through the catch in UpdateData.
                                NetworkDataSet.JobStatusRow jobStatusRow = jobRow.GetJobStatusRows()[0];
                                _dataSet.JobStatus.Rows.Remove(jobStatusRow);
                                _dataSet.Jobs.Rows.Remove(jobRow);
                            }
                            // Each printer must have both a PrinterStatus row and a
                            // PrinterCapabilities row, or [0] throws in the same way.
                            NetworkDataSet.PrinterStatusRow printerStatusRow = printerRow.GetPrinterStatusRows()[0];
                            NetworkDataSet.PrinterCapabilitiesRow printerCapabilitiesRow = printerRow.GetPrinterCapabilitiesRows()[0];
                            // Rows.Remove deletes immediately. Child rows go before the Printers
                            // row.
                            _dataSet.PrinterCapabilities.Rows.Remove(printerCapabilitiesRow);
                            _dataSet.PrinterStatus.Rows.Remove(printerStatusRow);
                            _dataSet.Printers.Rows.Remove(printerRow);
                        }
                        _dataSet.Printers.AcceptChanges();
                        _dataSet.PrinterStatus.AcceptChanges();
                        _dataSet.PrinterCapabilities.AcceptChanges();
                        _dataSet.Jobs.AcceptChanges();
                        _dataSet.JobStatus.AcceptChanges();
                    }
                }
            }

            // Status rows are upserted by key independently of the computer loop, including rows
            // for computers that were not in this snapshot.
            NetworkDataSet.ComputerStatusRow[] computerStatusRows = dataSet.ComputerStatus.Select() as NetworkDataSet.ComputerStatusRow[];
            if (computerStatusRows != null)
            {
                if (computerStatusRows.Length > 0)
                {
                    foreach (NetworkDataSet.ComputerStatusRow computerStatusRow in computerStatusRows)
                    {
                        _dataSet.ComputerStatus.LoadDataRow(computerStatusRow.ItemArray, true);
                    }
                }
            }
            _dataSet.Computers.EndLoadData();
            _dataSet.ComputerStatus.EndLoadData();
        }

        /// <summary>
        /// Upserts the incoming printers, printer status and capabilities. When an incoming
        /// printer's name differs from its master row, incoming jobs for that printer get the new
        /// name. Master jobs for it that are missing from the snapshot are renamed in place and
        /// upserted into the incoming Jobs table, so UpdateJobData loads them back with the new
        /// name.
        /// </summary>
        private void UpdatePrinterData(NetworkDataSet dataSet)
        {
            NetworkDataSet.PrintersRow[] printersRows = dataSet.Printers.Select() as NetworkDataSet.PrintersRow[];
            NetworkDataSet.PrinterStatusRow[] printerStatusRows = dataSet.PrinterStatus.Select() as NetworkDataSet.PrinterStatusRow[];
            NetworkDataSet.PrinterCapabilitiesRow[] printerCapabilitiesRows = dataSet.PrinterCapabilities.Select() as NetworkDataSet.PrinterCapabilitiesRow[];

            _dataSet.Printers.BeginLoadData();
            _dataSet.PrinterStatus.BeginLoadData();
            _dataSet.PrinterCapabilities.BeginLoadData();

            if (printersRows != null)
            {
                foreach (NetworkDataSet.PrintersRow printersRow in printersRows)
                {
                    // Is this a shared printer whose printer name has changed (Change Printer name in Printer Properties)
                    bool printerNameChanged = IsPrinterNameChanged(printersRow);

                    // The rename check must come before this upsert, because afterwards the master
                    // name equals the incoming name.
                    _dataSet.Printers.LoadDataRow(printersRow.ItemArray, true);

                    if (printerNameChanged)
                    {
                        List<string> modifiedJobGuidList = new List<string>();

                        // First update any printer names in jobs for the dataSet (shared printer that was renamed)
                        NetworkDataSet.JobsRow[] jobsRows = dataSet.FindJobs(printersRow.PrinterGuid);
                        if (jobsRows != null)
                        {
                            foreach (NetworkDataSet.JobsRow jobsRow in jobsRows)
                            {
                                jobsRow.PrinterName = printersRow.PrinterName;
                                modifiedJobGuidList.Add(jobsRow.JobGuid);
                            }
                        }

                        // Then update and remaining printer names in jobs for the shared printer across all computers
                        NetworkDataSet.JobsRow[] allJobsRows = _dataSet.FindJobs(printersRow.PrinterGuid);
                        // The loop walks master rows, so the assignment below changes the master
                        // set directly as well as the incoming copy.
                        foreach (NetworkDataSet.JobsRow jobsRow in allJobsRows)
                        {
                            if (!modifiedJobGuidList.Contains(jobsRow.JobGuid))
                            {
                                jobsRow.PrinterName = printersRow.PrinterName;
                                // LoadOption.Upsert writes the values as current values in the
                                // incoming set, adding the row if its key is absent.
                                dataSet.Jobs.LoadDataRow(jobsRow.ItemArray, LoadOption.Upsert);
                            }
                        }
                    }
                }
            }

            if (printerStatusRows != null)
            {
                foreach (NetworkDataSet.PrinterStatusRow printerStatusRow in printerStatusRows)
                {
                    _dataSet.PrinterStatus.LoadDataRow(printerStatusRow.ItemArray, true);
                }
            }

            if (printerCapabilitiesRows != null)
            {
                foreach (NetworkDataSet.PrinterCapabilitiesRow printerCapabilitiesRow in printerCapabilitiesRows)
                {
                    _dataSet.PrinterCapabilities.LoadDataRow(printerCapabilitiesRow.ItemArray, true);
                }
            }

            _dataSet.Printers.EndLoadData();
            _dataSet.PrinterStatus.EndLoadData();
            _dataSet.PrinterCapabilities.EndLoadData();
        }

        /// <summary>
        /// The first pass rebuilds each incoming status text from StatusFlags. A finalized job
        /// leaves the master set, and when licensed its job and status rows go to the recent-jobs
        /// set. A live job's status is upserted into the master set. The second pass upserts
        /// incoming jobs into the master set, except GUIDs already recorded in modifiedJobGuids.
        /// </summary>
        private void UpdateJobData(NetworkDataSet dataSet)
        {
            _dataSet.Jobs.BeginLoadData();
            _dataSet.JobStatus.BeginLoadData();

            // These flags are set when a master row was removed or an incoming status text was
            // rewritten. Only then does AcceptChanges run on the matching master table.
            bool deleteJobsRows = false;
            bool deleteJobStatusRows = false;

            bool licensed = Licensing.IsFeatureLicensed(Licensing.MaestroFeature.RecentJobsPane);
            List<string> modifiedJobGuids = new List<string>();

            NetworkDataSet.JobStatusRow[] jobStatusRows = dataSet.JobStatus.Select() as NetworkDataSet.JobStatusRow[];
            if (jobStatusRows != null)
            {
                foreach (NetworkDataSet.JobStatusRow jobStatusRow in jobStatusRows)
                {
                    // The recomputed text is written into the incoming row before that row is
                    // copied, so master and recent rows both carry it.
                    string newStatus = Maestro.Shared.Formatting.GetJobStatusText(jobStatusRow.StatusFlags);
                    if (newStatus != jobStatusRow.Status)
                    {
                        jobStatusRow.Status = newStatus;
                        deleteJobStatusRows = true;
                    }

                    if (jobStatusRow.Finalized)
                    {
                        // This job has completed
                        if (licensed)
                        {
                            // Copy new job we are deleting to recent jobs table
                            NetworkDataSet.JobsRow jobsRowNew = dataSet.Jobs.FindByJobGuid(jobStatusRow.JobGuid);
                            if (jobsRowNew != null)
                            {
                                // Recording the GUID keeps the master copy below from overwriting
                                // the incoming copy in the recent set, and keeps the second pass
                                // from loading the job back into the master set.
                                modifiedJobGuids.Add(jobStatusRow.JobGuid);
                                _recentJobsDataSet.Jobs.LoadDataRow(jobsRowNew.ItemArray, true);
                            }

                            // Move jobs between tables by removing copy from Jobs table, and add
                            // to Recent Jobs table
                            NetworkDataSet.JobsRow jobsRow = _dataSet.Jobs.FindByJobGuid(jobStatusRow.JobGuid);
                            if (jobsRow != null)
                            {
                                if (!modifiedJobGuids.Contains(jobStatusRow.JobGuid))
                                {
                                    modifiedJobGuids.Add(jobStatusRow.JobGuid);
                                    _recentJobsDataSet.Jobs.LoadDataRow(jobsRow.ItemArray, true);
                                }
                                    
                                // RemoveJobsRow takes the row out at once. The copy to the recent
                                // set happens before this line, while the row still exists.
                                _dataSet.Jobs.RemoveJobsRow(jobsRow);

                                deleteJobsRows = true;
                            }
                        }
                        else
                        {
                            NetworkDataSet.JobsRow jobsRow = _dataSet.Jobs.FindByJobGuid(jobStatusRow.JobGuid);
                            if (jobsRow != null)
                            {
                                _dataSet.Jobs.RemoveJobsRow(jobsRow);
                                deleteJobsRows = true;
                            }
                        }

                        // Remove job status row regardless of licensing
                        NetworkDataSet.JobStatusRow jobStatusRowTemp = _dataSet.FindJobStatus(jobStatusRow.JobGuid);
                        if (jobStatusRowTemp != null)
                        {
                            _dataSet.JobStatus.RemoveJobStatusRow(jobStatusRowTemp);
                            deleteJobStatusRows = true;
                        }

                        if (licensed)
                        {
                            // Add job status row to Recent Jobs table
                            _recentJobsDataSet.JobStatus.LoadDataRow(jobStatusRow.ItemArray, true);
                        }
                    }
                    else
					{
                        // Jobs that are not finalized keep a live status row in the master set,
                        // added or updated by key.
                        _dataSet.JobStatus.LoadDataRow(jobStatusRow.ItemArray, true);
                    }
                }
            }

            // Skipping GUIDs in modifiedJobGuids stops a job just moved to the recent set from
            // reappearing in the master Jobs table.
            NetworkDataSet.JobsRow[] jobsRows = dataSet.Jobs.Select() as NetworkDataSet.JobsRow[];
            if (jobsRows != null)
            {
                foreach (NetworkDataSet.JobsRow jobsRow in jobsRows)
                {
                    if (!modifiedJobGuids.Contains(jobsRow.JobGuid))
                    {
                        _dataSet.Jobs.LoadDataRow(jobsRow.ItemArray, true);
                    }
                }
            }

            if (deleteJobsRows)
            {
                _dataSet.Jobs.AcceptChanges();
            }
            if (deleteJobStatusRows)
            {
                _dataSet.JobStatus.AcceptChanges();
            }

            _dataSet.Jobs.EndLoadData();
            _dataSet.JobStatus.EndLoadData();
        }

        /// <summary>
        /// Returns the DatabaseConnection of the first master Computers row whose ComputerName
        /// equals Program.ComputerName, compared as an exact, case-sensitive string. Returns an
        /// empty string when there is no match.
        /// </summary>
        public string GetDatabaseConnection()
        {
            foreach (NetworkDataSet.ComputersRow computerRow in _dataSet.Computers.Rows)
            {
                if (computerRow.ComputerName == Program.ComputerName)
                {
                    return computerRow.DatabaseConnection;
                }
            }
            return "";
        }

        /// <summary>
        /// Sets the value on every matching row without AcceptChanges, so the rows stay Modified.
        /// Copies returned by Data carry the new value.
        /// </summary>
        public void SetDatabaseConnection(string databaseConnection)
        {
            foreach (NetworkDataSet.ComputersRow computerRow in _dataSet.Computers.Rows)
            {
                if (computerRow.ComputerName == Program.ComputerName)
                {
                    computerRow.DatabaseConnection = databaseConnection;
                }
            }
        }

        /// <summary>
        /// This and the Find methods below pass straight through to the master set's lookups and
        /// return its live rows, not copies.
        /// </summary>
        public NetworkDataSet.PrintersRow[] GetPrinters(string computerGuid)
        {
            return _dataSet.FindPrinters(computerGuid);
        }

        public NetworkDataSet.JobsRow[] GetPrinterJobs(string printerGuid)
        {
            return _dataSet.FindJobs(printerGuid);
        }

        public NetworkDataSet.ComputerStatusRow FindComputerStatus(string computerGuid)
        {
            return _dataSet.FindComputerStatus(computerGuid);
        }

        public NetworkDataSet.ComputersRow FindComputer(string computerGuid)
        {
            return _dataSet.FindComputer(computerGuid);
        }

        public NetworkDataSet.PrintersRow FindPrinter(string printerGuid)
        {
            return _dataSet.FindPrinter(printerGuid);
        }

        public NetworkDataSet.PrinterStatusRow FindPrinterStatus(string printerGuid)
        {
            return _dataSet.FindPrinterStatus(printerGuid);
        }

        public NetworkDataSet.PrinterCapabilitiesRow FindPrinterCapabilities(string printerGuid)
        {
            return _dataSet.FindPrinterCapabilities(printerGuid);
        }

        /// <summary>
        /// Looks in the master set first, then in the recent-jobs set, so a finished job can still
        /// be found by GUID.
        /// </summary>
        public NetworkDataSet.JobsRow FindJob(string jobGuid)
        {
            NetworkDataSet.JobsRow jobsRow = _dataSet.FindJob(jobGuid);
            if (jobsRow == null)
            {
                jobsRow = _recentJobsDataSet.FindJob(jobGuid);
            }
            return jobsRow;
        }

        /// <summary>
        /// Searches only the master set; jobs moved to the recent set are not included.
        /// </summary>
        public NetworkDataSet.JobsRow[] FindJobs(string printerGuid)
        {
            return _dataSet.FindJobs(printerGuid);
        }

        /// <summary>
        /// Falls back to the recent-jobs set like FindJob.
        /// </summary>
        public NetworkDataSet.JobStatusRow FindJobStatus(string jobGuid)
        {
            NetworkDataSet.JobStatusRow jobStatusRow = _dataSet.FindJobStatus(jobGuid);
            if (jobStatusRow == null)
            {
                jobStatusRow = _recentJobsDataSet.FindJobStatus(jobGuid);
            }
            return jobStatusRow;
        }

        public NetworkDataSet.EventsRow FindEvent(string eventGuid)
        {
            return _dataSet.FindEvent(eventGuid);
        }

        /// <summary>
        /// Searches only the recent-jobs set, ignoring live jobs.
        /// </summary>
        public NetworkDataSet.JobsRow FindRecentJob(string jobGuid)
        {
            return _recentJobsDataSet.FindJob(jobGuid);
        }

        public NetworkDataSet.JobStatusRow FindRecentJobStatus(string jobGuid)
        {
            return _recentJobsDataSet.FindJobStatus(jobGuid);
        }

        /// <summary>
        /// The result has one entry per key, in the same order, and holds null for a key that
        /// matches nothing.
        /// </summary>
        public List<DataRow> FindRows(List<string> keys)
        {
            List<DataRow> dataRows = new List<DataRow>();
            foreach (string key in keys)
            {
                DataRow dataRow = FindRow(key);
                dataRows.Add(dataRow);
            }

            return dataRows;
        }

        /// <summary>
        /// Tries a job (master, then recent), then a printer, then a computer. The first match
        /// wins, so a GUID present in more than one table resolves as a job.
        /// </summary>
        public DataRow FindRow(string key)
        {
            DataRow dataRow = FindJob(key);
            if (dataRow == null)
            {
                dataRow = FindPrinter(key);
                if (dataRow == null)
                {
                    dataRow = FindComputer(key);
                }
            }

            return dataRow;
        }

        public NetworkDataSet.PrintersRow[] GetAllPrinters()
        {
            // Returns the master rows themselves, so changes made through them change the shared
            // set.
            return _dataSet.Printers.Select() as NetworkDataSet.PrintersRow[];
        }

        public NetworkDataSet.PrintersRow[] GetAllPrinters_Sorted()
        {
            // The empty filter selects every row, sorted ascending by ComputerName and then
            // PrinterName.
            return _dataSet.Printers.Select(string.Empty, "ComputerName, PrinterName") as NetworkDataSet.PrintersRow[];
        }

        /// <summary>
        /// Returns false for a printer with no master row yet. CompareTo uses the current culture
        /// and is case-sensitive, so "Lobby" against "lobby" or "Lobby B" counts as a change.
        /// </summary>
        private bool IsPrinterNameChanged(NetworkDataSet.PrintersRow updatedRow)
        {
            NetworkDataSet.PrintersRow currentRow = _dataSet.FindPrinter(updatedRow.PrinterGuid);
            if (currentRow == null)
            {
                return false;
            }

            return updatedRow.PrinterName.CompareTo(currentRow.PrinterName) != 0;
        }

        public int GetEventTableCount()
        {
            int count;
            lock (_eventsReportSyncObject)
            {
                // Read under the events lock so the count does not interleave with an update,
                // remove or clear of the Events table.
                count = _dataSet.Events.Count;
            }

            return count;
        }

        public int GetRecentJobsTableCount()
        {
            int count;
            lock (_recentJobsReportSyncObject)
            {
                count = _recentJobsDataSet.Jobs.Count;
            }

            return count;
        }

        /// <summary>
        /// The GUID must exist in the recent-jobs set, since jobsRow.JobGuid is read before any
        /// null check. The status row is removed first, then the job row.
        /// </summary>
        public void RemoveRecentJobsRow(string jobGuid)
        {
            lock (_recentJobsReportSyncObject)
            {
                NetworkDataSet.JobsRow jobsRow = _recentJobsDataSet.Jobs.FindByJobGuid(jobGuid);
                NetworkDataSet.JobStatusRow jobStatusRow = _recentJobsDataSet.JobStatus.FindByJobGuid(jobsRow.JobGuid);
                if (jobStatusRow != null)
                {
                    _recentJobsDataSet.JobStatus.RemoveJobStatusRow(jobStatusRow);
                }
                _recentJobsDataSet.Jobs.RemoveJobsRow(jobsRow);
            }
        }

        /// <summary>
        /// The GUID must exist in the master Events table, because the row found is passed to
        /// RemoveEventsRow without a check.
        /// </summary>
        public void RemoveEventRow(string eventGuid)
        {
            lock (_eventsReportSyncObject)
            {
                NetworkDataSet.EventsRow eventsRow = _dataSet.Events.FindByEventGuid(eventGuid);
                _dataSet.Events.RemoveEventsRow(eventsRow);
            }
        }

        // This function does not check to see if the table is empty, do not 
        // call from code where it is not known if at least one event exists
        public string RemoveOldestEventRow()
        {
            string severity;
            lock (_eventsReportSyncObject)
            {
                // Index 0 is the earliest added row still present, since both CreateEvent and
                // UpdateEventsData append new rows at the end. Its severity is read before the row
                // is removed and is returned to the caller.
                NetworkDataSet.EventsRow eventsRow = _dataSet.Events.Rows[0] as NetworkDataSet.EventsRow;
                severity = eventsRow.Severity;
                _dataSet.Events.Rows.RemoveAt(0);
            }

            return severity;
        }

        /// <summary>
        /// Adds a row with a fresh brace-formatted GUID and the local-time tick count, then returns
        /// it. The row is already in the table, so any fields the caller sets afterwards are
        /// written outside the lock.
        /// </summary>
        public NetworkDataSet.EventsRow CreateEvent()
        {
            NetworkDataSet.EventsRow eventsRow;

            lock (_eventsReportSyncObject)
            {
                eventsRow = _dataSet.Events.NewEventsRow();
                eventsRow.EventGuid = System.Guid.NewGuid().ToString("B");
                eventsRow.LastUpdatedTicks = DateTime.Now.Ticks;
                _dataSet.Events.AddEventsRow(eventsRow);
            }

            return eventsRow;
        }

        /// <summary>
        /// Empties both recent-jobs tables under one lock, so a reader holding that lock never sees
        /// jobs without their status rows.
        /// </summary>
        public void ClearRecentJobs()
        {
            lock (_recentJobsReportSyncObject)
            {
                _recentJobsDataSet.Jobs.Clear();
                _recentJobsDataSet.JobStatus.Clear();
            }
        }

        public void ClearEvents()
        {
            lock (_eventsReportSyncObject)
            {
                _dataSet.Events.Clear();
            }
        }

        /// <summary>
        /// These three clear methods take no lock and clear only the tables they name.
        /// </summary>
        public void ClearComputers()
        {
            _dataSet.Computers.Clear();
            _dataSet.ComputerStatus.Clear();
        }

        public void ClearPrinters()
        {
            _dataSet.Printers.Clear();
            _dataSet.PrinterCapabilities.Clear();
            _dataSet.PrinterStatus.Clear();
        }

        public void ClearJobs()
        {
            _dataSet.Jobs.Clear();
            _dataSet.JobStatus.Clear();
        }

        /// <summary>
        /// Returns false only for an ID that is present in the sorted array and flagged blocked.
        /// Unknown IDs, or null arrays, are tracked. Example: with 209 blocked, 209 gives false and
        /// 999 gives true.
        /// </summary>
        public bool TrackMessage(int messageID)
        {
            bool trackMessage = true;
            if (_eventMessageIDs != null)
            {
                // search to see if we have a message with this ID
                int index = Array.BinarySearch(_eventMessageIDs, messageID);
                if (index >= 0)
                {
                    trackMessage = _eventMessageTrackData[index];
                }
            }
            return trackMessage;
        }

        /// <summary>
        /// Returns false whenever PrintersPane is unlicensed. With LocalPrintersOnly set, it
        /// returns true only when both the computer and the printer are local. Otherwise every
        /// printer and job event is tracked.
        /// </summary>
        public bool TrackEvent_PrinterOrJob(string computerName, string printerName)
        {
            bool trackPrinterJobEvents = false;
            if (Licensing.IsFeatureLicensed(Licensing.MaestroFeature.PrintersPane))
            {
                if (ViewFilter.Instance.LocalPrintersOnly)
                {
                    if (PrinterUtility.IsComputerLocal(computerName))
                    {
                        trackPrinterJobEvents = PrinterUtility.IsPrinterLocal(printerName);
                    }
                }
                else
                {
                    trackPrinterJobEvents = true;
                }
            }

            return trackPrinterJobEvents;
        }

        public bool TrackEvent_Inventory()
        {
            return Licensing.IsFeatureLicensed(Licensing.MaestroFeature.Inventory);
        }

        /// <summary>
        /// The message-ID block applies before any category check. Category matching is exact and
        /// case-sensitive. Categories other than "Printer", "Job" and "Inventory" are always
        /// tracked once the message ID is allowed.
        /// </summary>
        private bool TrackEvent(NetworkDataSet.EventsRow eventRow)
        {
            // First check to see if this specific event message should be ignored
            if (!TrackMessage(eventRow.MessageID))
            {
                return false;
            }

            // Then switch on events by event category
            switch (eventRow.Category)
            {
                case "Printer":
                case "Job":
                    // Make sure we should track printer or job events
                    return TrackEvent_PrinterOrJob(eventRow.ComputerName, eventRow.PrinterName);

                case "Inventory":
                    // Make sure we should track inventory events
                    return TrackEvent_Inventory();
            }

            return true;
        }

        public NetworkDataSet Data
        {
            get
            {
                // DataSet.Copy duplicates the schema and every row, so callers cannot change the
                // master set through this result. Each access copies the whole set, and recent
                // jobs are not included.
                return _dataSet.Copy() as NetworkDataSet;
            }
        }
    }
}
