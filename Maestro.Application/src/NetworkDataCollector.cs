/*
 * Keeps a shared, GUID-keyed table of network peers up to date by polling each peer's service for
 * a network data set, and copies each result into that peer's own data store. A one-shot timer
 * drives the work. While the peer table is empty, each tick tries to fill it from the local
 * service. Once it has entries, each tick queues thread-pool queries to the local peer and to a
 * bounded batch of remote peers, each batch capped per tick. The peer table, its ReaderWriterLock
 * and a running count of busy query threads are shared between the timer thread and the pool
 * threads. Shutdown stops the timer and waits briefly for queries in flight.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Timers;

using Maestro.Library.Networking;
using MaestroLibraryConnectException = Maestro.Library.ConnectException;
using NetworkDataSet = Maestro.Library.NetworkDataSetForMaestroApp;
using Seagull.Framework.Utility;
using Properties = Maestro.Application.Properties;


namespace Maestro.Application
{
    /// <summary>
    /// Built once with a peer table and lock supplied by the caller, so other code reading the same
    /// dictionary must take the same ReaderWriterLock. The constructor starts the timer, so polling
    /// begins at once; Shutdown is the only way to stop it.
    /// </summary>
    internal class NetworkDataCollector
    {
        /// <summary>
        /// Lock waits in milliseconds; when a ReaderWriterLock wait times out it throws an
        /// ApplicationException, which each caller here catches and traces instead of blocking
        /// forever.
        /// </summary>
        const int STANDARD_READER_LOCK_TIMEOUT = 5000;    // 5 seconds
        const int STANDARD_WRITER_LOCK_TIMEOUT = 5000;    // 5 seconds

        /// <summary>
        /// Steady-state tick period once polling is running; the timer switches to it from
        /// InitialRefreshInterval after the first productive or failed tick.
        /// </summary>
        const int  NetworkInfoRefreshInterval = 1000;     // One thousand milliseconds
        /// <summary>
        /// Makes the first tick fire almost at once after construction, so the peer table starts
        /// filling without a one-second delay.
        /// </summary>
        const int InitialRefreshInterval      = 1;        // One millisecond

        /// <summary>
        /// Guards _networkPeerList; readers take it for lookups and enumeration, and
        /// UpdateNetworkPeerList upgrades to a writer only when it adds a new peer.
        /// </summary>
        private System.Threading.ReaderWriterLock _networkPeerListLock;
        /// <summary>
        /// Cached delegate to GetPeerInfo, handed to ThreadPool.QueueUserWorkItem with a peer GUID
        /// as its state.
        /// </summary>
        private System.Threading.WaitCallback _threadPoolCallBack;

        /// <summary>
        /// Upper bound on how many remote queries one tick may queue; settable from outside through
        /// MaximumConnectionsPerSecond.
        /// </summary>
        private int _maximumConnectionsPerSecond;
        /// <summary>
        /// Makes the first QueryLocalService call return without querying; the bootstrap branch of
        /// OnRefreshTimer also clears it when it moves the timer to the steady interval.
        /// </summary>
        private bool _firstRefresh = true;
        private System.Timers.Timer _refreshTimer;

        private object _shutdownSyncObject = new Object();   // used to synchronize access to _shutdownInProgress
        /// <summary>
        /// Volatile so pool threads see the shutdown flag at once; writes happen under
        /// _shutdownSyncObject in Shutdown, and the refresh loop, UpdateNetworkPeerList,
        /// GetNetworkDataSet and SaveRetrievedData all check it before doing more work.
        /// </summary>
        private volatile bool _shutdownInProgress = false;
        /// <summary>
        /// Half of the thread pool's maximum worker threads, fixed in the constructor; once
        /// _nQueryingThreads reaches it, ticks stop queuing queries.
        /// </summary>
        private int _maximumQueryingThreadsAllowed;
        /// <summary>
        /// Changed only with Interlocked: raised right after each work item is queued, lowered in
        /// GetPeerInfo's outer finally, so it counts queued plus running queries.
        /// </summary>
        private int _nQueryingThreads = 0;

        /// <summary>
        /// Round-robin queue of remote peer GUIDs, read only on the timer thread; it is refilled
        /// from the peer table's keys only once it has emptied, so no GUID appears twice in one
        /// pass.
        /// </summary>
        private Queue<string> _peersToQuery = new Queue<string>();

        /// <summary>
        /// The shared peer table, keyed by computer GUID as reported in each data set's Computers
        /// rows.
        /// </summary>
        private Dictionary<string, NetworkPeer> _networkPeerList;
        private string _localHost;
        private string _localHostGuid;
        /// <summary>
        /// Compared against incoming ComputerName values to recognise the local machine; in the
        /// cluster case it holds the upper-cased cluster name.
        /// </summary>
        private string _localHostUpperInvariant;
        private string _localIP;
        /// <summary>
        /// The one NetworkPeer that stands for this machine; UpdateNetworkPeerList puts this same
        /// instance into the table, so its flags and data store are shared with the table entry.
        /// </summary>
        private NetworkPeer _localPeer;

        /// <summary>
        /// Set by InitializeLocalHostInformation when the cluster resource was online; it then
        /// decides how IsLocalMaestroServiceRunning checks the service and whether bootstrap data
        /// must match the cluster GUID.
        /// </summary>
        private bool _useClusterIdentity;

        // The following variables are to keep track of the time when the NetworkDataCollector thread gets started up.
        // If the required services (service port and print manager) are not available, give it sometime to start up
        // before the "required service is not running" appears.
        private DateTime _timeAtStartup = DateTime.Now;
        /// <summary>
        /// Grace period measured from construction; ShowServiceNotRunningMessage stays silent until
        /// it has passed.
        /// </summary>
        private TimeSpan _timeToWaitForService = new TimeSpan(0, 0, 10);  // Wait 10 seconds
        /// <summary>
        /// Once true, the two "not running" paths in QueryLocalService and OnRefreshTimer stop
        /// calling ShowServiceNotRunningMessage; GetPeerInfo's exception handler calls it
        /// regardless.
        /// </summary>
        private bool _initialServiceNotRunningMessageShown;

        // The friendly name of the service process
        // For example, if the service assembly name is MaestroService.exe, then 
        // the process' friendly name is MaestroService
        private readonly string serviceProcessName = Path.GetFileNameWithoutExtension(Identity.Component.ServiceFile);


        // Constructor
        public NetworkDataCollector(Dictionary<string, NetworkPeer> networkPeerList, ReaderWriterLock networkListLock, ClusterSnapshot clusterSnapshot)
        {
            // Both references are kept, not copied, so changes made here are seen by every other
            // holder of the dictionary.
            _networkPeerList = networkPeerList;
            _networkPeerListLock = networkListLock;

            // Get local host name/IP and initialize local peer
            InitializeLocalHostInformation(clusterSnapshot);
            // Local identity must be resolved first, because the peer is built from the
            // upper-cased host name and IP set just above.
            _localPeer = new NetworkPeer(_localHostUpperInvariant, _localIP, true);
            // Starts the local peer's CanQuery flag from a live service check, which picks the
            // cluster or the process test depending on _useClusterIdentity.
            _localPeer.CanQuery = IsLocalMaestroServiceRunning();

            // Created before the timer starts, since the first tick may queue work items that use
            // this delegate.
            _threadPoolCallBack = new WaitCallback(this.GetPeerInfo);

            _maximumConnectionsPerSecond = GlobalSettings.MaximumConnectionsPerSecond;

            int workerThreads;  // work here is suffix, not prefix.
            int completionPortThreads;
            ThreadPool.GetMaxThreads(out workerThreads, out completionPortThreads);
            // With integer division, a pool reporting 1000 maximum worker threads gives a cap of
            // 500 concurrent queries, and an odd count such as 31 gives 15.
            _maximumQueryingThreadsAllowed = workerThreads / 2;  // cut this number in half to get _maximumQueryingThreadsAllowed

            _refreshTimer = new System.Timers.Timer();

            _refreshTimer.Elapsed += new ElapsedEventHandler(this.OnRefreshTimer);
            // Combined with AutoReset = false below, the timer fires once after about one
            // millisecond; OnRefreshTimer re-enables it in its finally, so ticks never overlap.
            _refreshTimer.Interval = InitialRefreshInterval;

            // One-shot mode: each tick must set Enabled back to true to schedule the next, which
            // lets Shutdown stop the chain by setting _shutdownInProgress under the sync lock.
            _refreshTimer.AutoReset = false;
            _refreshTimer.Start();
        }


        /// <summary>
        /// Picks the identity this collector presents: the cluster name, IP and GUID when the
        /// cluster resource is online, otherwise the node's own name, IP and GUID. Any exception in
        /// the cluster path, such as a name that resolves to no address, leaves _useClusterIdentity
        /// false, so the node identity is used instead.
        /// </summary>
        private void InitializeLocalHostInformation(ClusterSnapshot clusterSnapshot)
        {
            _useClusterIdentity = false;

            try
            {
                // The flag is set only after every cluster field is assigned, so a failure part
                // way leaves it false and the node branch below overwrites any partly set fields.
                if (clusterSnapshot.ResourceOnline == true)
                {
                    _localHost = clusterSnapshot.ClusterName;
                    _localHostUpperInvariant = _localHost.ToUpperInvariant();
                    // Takes the first address DNS returns for the cluster name; an empty result
                    // makes the indexer throw, which is caught and leads to the node identity.
                    _localIP = Dns.GetHostAddresses(_localHost)[0].ToString();
                    _localHostGuid = clusterSnapshot.ClusterGuid;

                    if (TraceControl.TraceLevelSwitch.TraceInfo)
                        Trace.TraceInformation("InitializeLocalHostInformation  Using cluster identity...  _localHost: {0}  _localIP: {1}  _localHostGuid: {2}\n", _localHost, _localIP, _localHostGuid);

                    _useClusterIdentity = true;
                }
            }
            catch (Exception exp)
            {
                if (TraceControl.TraceLevelSwitch.TraceError)
                    Trace.TraceError("NetworkDataCollector.InitializeLocalHostInformation  Exception Message: {0}\n", exp.Message);
            }

            // Fallback path, taken when the resource is offline or any cluster lookup threw.
            if (_useClusterIdentity == false)
            {
                _localHost = ComputerUtility.NodeComputerName;
                _localIP = ComputerUtility.NodeComputerIpAddress;
                _localHostUpperInvariant = _localHost;
                _localHostGuid = PrinterUtility.GetLocalComputerGuid();

                if (TraceControl.TraceLevelSwitch.TraceInfo)
                    Trace.TraceInformation("InitializeLocalHostInformation  Using node identity...  _localHost: {0}  _localIP: {1}  _localHostGuid: {2}\n", _localHost, _localIP, _localHostGuid);
            }

            // Publishes the chosen name, cluster or node, for the rest of the application.
            Program.ComputerName = _localHost;
        }


        /// <summary>
        /// Read each tick by OnRefreshTimer's loop, so a new value takes effect from the next tick.
        /// </summary>
        public int MaximumConnectionsPerSecond
        {
            get
            {
                return _maximumConnectionsPerSecond;
            }

            set
            {
                _maximumConnectionsPerSecond = value;
            }
        }


        // Check if Maestro Service is running ... and return the result
        private bool IsLocalMaestroServiceRunning()
        {
            // In the cluster case the service counts as running when the cluster resource is
            // online, checked through a fresh snapshot that is disposed right after.
            if (_useClusterIdentity)
            {
                using (ClusterSnapshot clusterSnapshot = new ClusterSnapshot())
                    return clusterSnapshot.ResourceOnline;
            }
            else
            {
                // Check whether MaestroService is running locally... 
                Process[] processes = Process.GetProcessesByName(serviceProcessName);
                // Outside a cluster, any process whose name matches the service file name without
                // its extension counts as the service running.
                bool result = (processes.Length > 0);

                if (result == false)
                {
                    // Non-cluster environment... Also check for vshost process
                    processes = Process.GetProcessesByName(serviceProcessName + ".vshost");
                    // A second match on the same name with ".vshost" appended also counts as
                    // running.
                    result = (processes.Length > 0);
                }

                return result;
            }
        }


        /// <summary>
        /// Shows the "required service not running" notice only once more than ten seconds have
        /// passed since construction. An earlier call does nothing and leaves the flag false: for
        /// example, a call 4 seconds after startup is skipped, and one at 12 seconds shows the
        /// notice and sets _initialServiceNotRunningMessageShown.
        /// </summary>
        private void ShowServiceNotRunningMessage()
        {
            // _timeAtStartup is set when the field initialisers run, so the span is measured from
            // construction of this collector.
            TimeSpan currentSpan = DateTime.Now.Subtract(_timeAtStartup);

            // Wait 10 seconds before showing the "Product Service is shutdown" message
            if (currentSpan > _timeToWaitForService)
            {
                MessageUtility.Notify(string.Format(Maestro.Application.Properties.Resources.requiredServiceNotRunning, Identity.Product.Name), MessageID.ServiceNotRunning);
                _initialServiceNotRunningMessageShown = true;
            }
        }


        /// <summary>
        /// Applies one data set to the shared peer table. It first asks MainForm to remove the
        /// GUIDs listed as deleted, then renames, re-addresses or re-flags known peers and adds new
        /// ones. Status changes raise online or offline notices. For new peers those notices are
        /// suppressed when firstUpdate is true, as in the bootstrap load, so the status bar isn't
        /// flooded. Callers are the bootstrap branch of OnRefreshTimer and GetPeerInfo for the
        /// local peer.
        /// </summary>
        private void UpdateNetworkPeerList(NetworkDataSet networkDataSet, bool firstUpdate)
        {
            // Runs on the timer or a pool thread, so the UI culture is reapplied before any
            // resource strings are formatted.
            CultureSupport.UpdateCurrentUICulture();

            // First, remove stale computers...
            if (networkDataSet.DeletedComputers.Rows.Count > 0)
            {
                // Deleted GUIDs are gathered first, then passed to MainForm in one call.
                var peerGuidsToRemove = new List<string>();

                foreach (NetworkDataSet.DeletedComputersRow row in networkDataSet.DeletedComputers.Rows)
                {
                    peerGuidsToRemove.Add(row.ComputerGuid);
                }

                // Removal from the table is left to MainForm.RemoveComputers; this method does not
                // touch _networkPeerList for deletions.
                MainForm.Instance.RemoveComputers(peerGuidsToRemove);
            }

            // Then, add or update computers...
            if (networkDataSet.Computers.Rows.Count > 0)
            {
                try
                {
                    // A reader lock covers the whole pass; it is upgraded only for rows whose GUID
                    // isn't in the table yet.
                    _networkPeerListLock.AcquireReaderLock(STANDARD_READER_LOCK_TIMEOUT);

                    try
                    {
                        // Rows are skipped once shutdown has begun, so no peer is added or changed
                        // while Shutdown waits.
                        if (_shutdownInProgress == false)
                        {
                            NetworkPeer networkPeer;

                            foreach (NetworkDataSet.ComputersRow row in networkDataSet.Computers.Rows)
                            {
                                // Known peer: only fields that differ are written, and CanQuery
                                // follows whether the row's status text is "ServiceRunning".
                                if (_networkPeerList.TryGetValue(row.ComputerGuid, out networkPeer))
                                {
                                    if (networkPeer.Name != row.ComputerName)
                                    {
                                        networkPeer.Name = row.ComputerName;
                                    }

                                    if (networkPeer.IP != row.IpAddress)
                                    {
                                        networkPeer.IP = row.IpAddress;
                                    }

                                    // CanQuery is what OnRefreshTimer and QueryLocalService check
                                    // before queuing a query, so a peer reported as not running
                                    // stops being polled from the next tick.
                                    if ((networkPeer.CanQuery == false) && (row.Status == "ServiceRunning"))
                                    {
                                        networkPeer.CanQuery = true;
                                    }

                                    else if ((networkPeer.CanQuery == true) && (row.Status != "ServiceRunning"))
                                    {
                                        networkPeer.CanQuery = false;
                                    }

                                    // Update networPeer.PeerStatus and raise computer status event if needed...
                                    try
                                    {
                                        // A status string that isn't a PeerStatus name throws
                                        // here; the inner catch traces it and leaves PeerStatus
                                        // unchanged, and the loop goes on with the next row.
                                        var peerStatus = (PeerStatus)Enum.Parse(typeof(PeerStatus), row.Status);

                                        if (peerStatus != networkPeer.PeerStatus)
                                        {
                                            string format = null;

                                            // Only changes into or out of ServiceRunning produce a
                                            // notice; for example, a change from one non-running
                                            // status to another updates PeerStatus but leaves
                                            // format null, so nothing is shown.
                                            if (peerStatus == PeerStatus.ServiceRunning)
                                            {
                                                format = string.Format(Maestro.Application.Properties.Resources.computerIsOnline, row.ComputerName);
                                            }
                                            else if (networkPeer.PeerStatus == PeerStatus.ServiceRunning)
                                            {
                                                format = string.Format(Maestro.Application.Properties.Resources.computerIsOffline, row.ComputerName);
                                            }

                                            // PeerStatus is updated after the old value was used
                                            // to decide on the offline notice above, so this order
                                            // matters.
                                            networkPeer.PeerStatus = peerStatus;

                                            if(format != null)
                                            {
                                                MainForm.Instance.NotifyComputerInformationEvent(row.ComputerName, format);
                                            }
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        if (TraceControl.TraceLevelSwitch.TraceError)
                                            Trace.TraceError("NetworkDataCollector::UpdateNetworkPeerList  PeerStatus conversion failed.   Exception Message: {0}\n", exp.Message);
                                    }
                                }
                                else
                                {
                                    // Upgrading keeps the thread's reader claim but may briefly
                                    // give up the lock, so other writers can run in between; the
                                    // matching downgrade in the finally restores the reader lock
                                    // that the outer finally releases.
                                    LockCookie lockCookie = _networkPeerListLock.UpgradeToWriterLock(STANDARD_WRITER_LOCK_TIMEOUT);
                                    
                                    try
                                    {
                                        // Create new peer...
                                        if(row.ComputerName == _localHostUpperInvariant)
                                        {
                                            networkPeer = _localPeer;
                                        }
                                        else
                                        {
                                            networkPeer = new NetworkPeer(row.ComputerName, row.IpAddress);
                                        }

                                        // The indexer is used as an add, since TryGetValue just
                                        // failed for this GUID.
                                        _networkPeerList[row.ComputerGuid] = networkPeer;

                                        // Unlike the known-peer branch, this parse has no catch of
                                        // its own; a bad status text leaves this branch through
                                        // the outer catch.
                                        networkPeer.PeerStatus = (PeerStatus)Enum.Parse(typeof(PeerStatus), row.Status);

                                        string format;

                                        if(networkPeer.PeerStatus == PeerStatus.ServiceRunning)
                                        {
                                            format = Maestro.Application.Properties.Resources.computerIsOnline;

                                            networkPeer.CanQuery = true; // the service is running on peer
                                        }
                                        else
                                        {
                                            format = Maestro.Application.Properties.Resources.computerIsOffline;

                                            networkPeer.CanQuery = false; // the service is not running on peer
                                        }

                                        // Only notify thru status bar if it's not the first "update"
                                        if (firstUpdate == false)
                                        {
                                            // New peers are announced only on non-first updates;
                                            // the bootstrap call passes true, so its initial peers
                                            // appear without status-bar notices.
                                            MainForm.Instance.NotifyComputerInformationEvent(row.ComputerName, string.Format(format, row.ComputerName));
                                        }
                                    }
                                    finally
                                    {
                                        _networkPeerListLock.DowngradeFromWriterLock(ref lockCookie);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        _networkPeerListLock.ReleaseReaderLock();
                    }
                }
                catch (Exception exp)
                {
                    if (TraceControl.TraceLevelSwitch.TraceError)
                        Trace.TraceError("NetworkDataCollector::UpdateNetworkPeerList  Exception Message: {0}\n", exp.Message);
                }
            }
        }


        /// <summary>
        /// Refills the round-robin queue with every peer GUID except the local one, which
        /// QueryLocalService handles separately. Callers use it only when the queue is empty. A
        /// lock timeout is traced and leaves the queue empty.
        /// </summary>
        private void LoadPeersToQuery()
        {
            try
            {
                _networkPeerListLock.AcquireReaderLock(STANDARD_READER_LOCK_TIMEOUT);

                try
                {
                    foreach (string key in _networkPeerList.Keys)
                    {
                        // Skipping _localHostGuid keeps the local peer out of the remote batch and
                        // its per-tick connection limit.
                        if (key != _localHostGuid)
                            _peersToQuery.Enqueue(key);
                    }
                }
                finally
                {
                    _networkPeerListLock.ReleaseReaderLock();
                }
            }
            catch (Exception exp)
            {
                if (TraceControl.TraceLevelSwitch.TraceError)
                    Trace.TraceError("NetworkDataCollector.LoadPeersToQuery  Exception Message: {0}\n", exp.Message);
            }
        }


        /// <summary>
        /// Queues one query of the local service per tick, when none is running. If the local peer
        /// is marked unable to query, the service is checked again first; when it is found running
        /// the flag is restored and the query goes ahead. When it is still down, the not-running
        /// notice is tried instead. The first call after construction returns at once, as the
        /// comment below explains.
        /// </summary>
        private void QueryLocalService()
        {
            // In Maestro GUI, skip the first QueryLocalService operation.  The reason is that in Maestro GUI,
            // the method OnRefreshTimer does a "QueryLocalService" first.  However, in the cluster environment,
            // the local Maestro service (MaestroService) doesn't appear to "serve" the local Maestro GUI until
            // after it has pulled several networking info from several peers... thereby causing the local
            // Maestro GUI to show a "CANNOT CONNECT" error when the local Maestro GUI starts up, to the end
            // user's surprise and confusion.
            if (_firstRefresh)
            {
                _firstRefresh = false;
                return;
            }

            try
            {
                // Query Local Service
                if (_localPeer.QueryRunning == false)
                {
                    // Check if local host can query
                    bool queryLocal = true;

                    // CanQuery false means the last check or query found the service down, so a
                    // fresh process or cluster check decides whether to try again this tick.
                    if (_localPeer.CanQuery == false)
                    {
                        queryLocal = false;

                        // Check if local MaestroService is running...
                        if (IsLocalMaestroServiceRunning())
                        {
                            _localPeer.CanQuery = true;

                            // Since the local service is running now, we can query instead of
                            // showing the "local service is not running" message to the user
                            queryLocal = true;

                            if (TraceControl.TraceLevelSwitch.TraceInfo)
                                Trace.TraceInformation("NetworkDataCollector.QueryLocalService  Local service is now running");

                            try
                            {
                                Program.ApplicationEventLog.WriteEntry("Local service is now running", EventLogEntryType.Information);
                            }
                            catch
                            {
                                // Do nothing: can't write to the event log even though it's not supposed to happen...
                            }
                        }
                        else if (_initialServiceNotRunningMessageShown == false)
                        {
                            ShowServiceNotRunningMessage();
                        }
                    }

                    // The count is raised only after queuing, so the work item's finally in
                    // GetPeerInfo balances it.
                    if (queryLocal == true)
                    {
                        // The state passed is _localHostGuid, which GetPeerInfo uses to look the
                        // local peer up in the table.
                        ThreadPool.QueueUserWorkItem(_threadPoolCallBack, _localHostGuid);
                        Interlocked.Increment(ref _nQueryingThreads);
                    }
                }
            }
            catch (Exception exp)
            {
                if (TraceControl.TraceLevelSwitch.TraceError)
                    Trace.TraceError("NetworkDataCollector.QueryLocalService  Exception Message: {0}\n", exp.Message);
            }
        }


        /// <summary>
        /// One tick of the polling loop, run on a timer thread. When the peer table is empty it
        /// works to fill it from the local service. Otherwise it queues the local query and then a
        /// round-robin batch of remote queries, limited by MaximumConnectionsPerSecond and the
        /// thread cap. Exceptions are traced, and the finally re-arms the one-shot timer unless
        /// shutdown has started.
        /// </summary>
        private void OnRefreshTimer(Object source, ElapsedEventArgs eventArgs)
        {
            // Disabling first keeps the timer off while the tick runs; the finally decides whether
            // to turn it back on.
            _refreshTimer.Enabled = false;

            try
            {
                // Any thread count at or above the cap skips this tick; the finally still
                // re-enables the timer, so the next tick tries again.
                if (_nQueryingThreads >= _maximumQueryingThreadsAllowed)
                    return;

                // A non-empty table means bootstrap is done and normal polling runs; an empty one
                // sends the tick to the bootstrap branch below.
                if (_networkPeerList.Count > 0)
                {
                    // Local query first, so it is queued even if the remote batch uses up the
                    // thread cap.
                    QueryLocalService();

                    // Refill happens only on an empty queue, so peers left over from the previous
                    // tick are served before any peer is queued again.
                    if (_peersToQuery.Count == 0)
                        LoadPeersToQuery();

                    if (_peersToQuery.Count > 0)
                    {
                        _networkPeerListLock.AcquireReaderLock(STANDARD_READER_LOCK_TIMEOUT);

                        try
                        {
                            int queriedConnections = 0;
                            string firstPeerGuid = null;

                            // The loop stops at whichever comes first: the per-tick connection
                            // limit, the thread cap, shutdown, an empty table, or a full lap of
                            // the queue. For example, with a limit of 5 and peers A, B and C, it
                            // queues A, B and C, refills the queue when it runs empty, sees A at
                            // the front again and stops, so each peer is queued at most once per
                            // tick.
                            while (queriedConnections < _maximumConnectionsPerSecond &&
                                   _nQueryingThreads < _maximumQueryingThreadsAllowed &&
                                   !_shutdownInProgress)
                            {
                                // The queue is not empty here: it was non-empty on entry, and each
                                // pass refills it or breaks when it runs out, as checked below.
                                string peerGuid = _peersToQuery.Dequeue();
                                NetworkPeer networkPeer;

                                // GUIDs can be stale if peers were removed after the queue was
                                // filled; those are dropped silently and do not count toward the
                                // limit.
                                if (_networkPeerList.TryGetValue(peerGuid, out networkPeer))
                                {
                                    if (firstPeerGuid == null)
                                        firstPeerGuid = peerGuid;

                                    // Peers with a query still in flight are skipped, so one peer
                                    // never has two queries at once; a skipped peer still uses up
                                    // its place in this lap.
                                    if (networkPeer.CanQuery == true && networkPeer.QueryRunning == false)
                                    {
                                        ThreadPool.QueueUserWorkItem(_threadPoolCallBack, peerGuid);
                                        Interlocked.Increment(ref _nQueryingThreads);

                                        ++queriedConnections;
                                    }
                                }

                                // When the queue runs empty mid-tick it is refilled at once, so
                                // the lap check below can detect the wrap-around.
                                if (_peersToQuery.Count == 0)
                                {
                                    LoadPeersToQuery();   // not critical if this fails...

                                    if (_peersToQuery.Count == 0)
                                        break;
                                }

                                // Peek without removing: the front GUID is only compared with the
                                // first one served this tick.
                                string peerGuidFrontOfQueue = _peersToQuery.Peek();

                                // Meeting the first served GUID again means every peer has had a
                                // turn this tick. If no GUID was found in the table yet,
                                // firstPeerGuid is null and this never matches.
                                if (peerGuidFrontOfQueue == firstPeerGuid)
                                    break;
                            }
                        }
                        finally
                        {
                            _networkPeerListLock.ReleaseReaderLock();
                        }
                    }

                    // Steady polling uses the one-second interval; this also moves the timer there
                    // on the first normal tick after a successful bootstrap.
                    if (_refreshTimer.Interval < NetworkInfoRefreshInterval)
                    {
                        _refreshTimer.Interval = NetworkInfoRefreshInterval;
                    }
                }
                else
                {
                    // Note:  _localPeer.CanQuery will start out as false
                    //        _localPeer.QueryRunning will start out as false
                    //        _localPeer.Timestamp will start out as minimum date... and later on have values 
                    //              after the GetNetworkDataSet method gets called...

                    // For the following discussion, treat "CanQuery = true"  as "local service is running"
                    //                                "CanQuery = false" as "local service is NOT running"

                    // Initially, the local service might not be running... so CanQuery will be false
                    //
                    //     Scenario #1:  User starts Maestro GUI on Node-1 before cluster service starts...
                    //          step 0:  Maestro GUI starts up on Node-1 ... shows the "Product Service shut down..." message
                    //          step 1:  IT starts up the cluster service (this is when "OnRefreshTimer" starts first getting called)
                    //          step 2:  (after a moment or two...) If the local service appears to be running...
                    //                       then CanQuery = true
                    //                       then set OnRefreshTimer's interval to InitialRefreshInterval and return...
                    //                           so that on the next step... QueryRunning gets set to true...
                    //                           and we query over at GetNetworkDataSet so that we get an initial set of data to start with....
                    //          step 3:  if GetNetworkDataSet fails, then call _localPeer.ResetTimestamp() so that step 2 repeats again....
                    //          step 4:  if GetNetworkDataSet succeeds, then set OnRefreshTimer's interval to NetworkInfoRefreshInterval
                    //                           so that the service is queried for data only once every second...
                    //          step 5:  on subsequent executions of OnRefreshTimer's execution... local service will be queried... if
                    //                        data is returned... then local datastore (_localPeer.NetworkDataSet) gets updated...  and the normal ongoing traffic proceeds...

                    if (_localPeer.CanQuery == true) // local service is running ... do the _localPeer.ResetTimestamp(); thing again
                    {
                        // Bootstrap fetch runs on this timer thread, not the pool. A null or empty
                        // result, or an error other than a local service stop, keeps the table
                        // empty and makes the next tick try again.
                        using (NetworkDataSet networkDataSet = GetNetworkDataSet(_localPeer))
                        {
                            // For example, a service that answers with zero Computers rows is
                            // treated like no answer: the interval goes up to one second and the
                            // local timestamp is reset so the next fetch starts over.
                            if (networkDataSet == null || networkDataSet.Computers.Rows.Count == 0)
                            {
                                // Only the first miss changes the interval and clears
                                // _firstRefresh; later misses find the interval already at one
                                // second.
                                if (_refreshTimer.Interval < NetworkInfoRefreshInterval)
                                {
                                    _refreshTimer.Interval = NetworkInfoRefreshInterval;
                                    _firstRefresh = false;
                                }

                                // Reset timestamp to minimum date...
                                _localPeer.ResetTimestamp();
                            }
                            else
                            {
                                // In the cluster case the data counts only if it has a row whose
                                // ComputerGuid and ClusterGuid both equal the local cluster GUID;
                                // otherwise nothing is saved and the table stays empty until a
                                // later tick.
                                if (_useClusterIdentity)
                                {
                                    // The GUID is placed inside single quotes in a DataTable
                                    // filter expression, so the filter depends on the GUID text
                                    // containing no quote.
                                    string filter = string.Format("ComputerGuid = '{0}' AND ClusterGuid = '{1}'", _localHostGuid, _localHostGuid);
                                    NetworkDataSet.ComputersRow[] localComputersRows = networkDataSet.Computers.Select(filter) as NetworkDataSet.ComputersRow[];

                                    if (localComputersRows.Length > 0)
                                    {
                                        if (TraceControl.TraceLevelSwitch.TraceInfo)
                                            Trace.TraceInformation("NetworkDataCollector.OnRefreshTimer  Service running under cluster context\n");

                                        // Takes the protocol version from the first row whose
                                        // upper-cased name equals the local name; if none matches,
                                        // DataManager keeps its current value.
                                        foreach (NetworkDataSet.ComputersRow row in networkDataSet.Computers.Rows)
                                        {
                                            if (row.ComputerName.ToUpperInvariant() == _localHostUpperInvariant)
                                            {
                                                DataManager.Instance.ProtocolVersion = row.ProtocolVersion;
                                                break;
                                            }
                                        }

                                        // Save first, then fill the table; once
                                        // UpdateNetworkPeerList adds rows, the next tick takes the
                                        // normal branch, with the timer still at one millisecond,
                                        // so it comes almost at once.
                                        SaveRetrievedData(_localHostGuid, _localPeer, networkDataSet);
                                        // Passing true suppresses online and offline notices for
                                        // new peers in this first load.
                                        UpdateNetworkPeerList(networkDataSet, true);
                                    }
                                    else
                                    {
                                        if (TraceControl.TraceLevelSwitch.TraceInfo)
                                            Trace.TraceInformation("NetworkDataCollector.OnRefreshTimer  Service NOT yet running under cluster context\n");
                                    }
                                }
                                else
                                {
                                    foreach (NetworkDataSet.ComputersRow row in networkDataSet.Computers.Rows)
                                    {
                                        if (row.ComputerName.ToUpperInvariant() == _localHostUpperInvariant)
                                        {
                                            DataManager.Instance.ProtocolVersion = row.ProtocolVersion;
                                            break;
                                        }
                                    }

                                    SaveRetrievedData(_localHostGuid, _localPeer, networkDataSet);
                                    UpdateNetworkPeerList(networkDataSet, true);
                                }
                            }
                        }
                    }
                    else // local service is NOT running
                    {
                        // The first tick with no local service only moves the timer to one second
                        // and skips the check; from the next tick on, each tick checks the service
                        // again.
                        if (_refreshTimer.Interval < NetworkInfoRefreshInterval)
                        {
                            _refreshTimer.Interval = NetworkInfoRefreshInterval;
                            _firstRefresh = false;
                        }
                        else
                        {
                            // Check whether the service has started 
                            _localPeer.CanQuery = IsLocalMaestroServiceRunning();

                            // Local host says that the service is not running
                            if (_localPeer.CanQuery == false)
                            {
                                if (_initialServiceNotRunningMessageShown == false)
                                    ShowServiceNotRunningMessage();
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                if (TraceControl.TraceLevelSwitch.TraceError)
                    Trace.TraceError("NetworkDataCollector.OnRefreshTimer  Exception Message: {0}\n", exp.Message);
            }
            finally
            {
                // The re-arm runs under the same lock Shutdown holds while it sets the flag, so a
                // tick ending during shutdown sees _shutdownInProgress and leaves the timer off.
                bool gotLock = false;
                try
                {
                    // The ref gotLock form of Monitor.Enter lets the inner finally release the
                    // lock only when it was actually taken.
                    Monitor.Enter(_shutdownSyncObject, ref gotLock);

                    if (_shutdownInProgress == false)
                        _refreshTimer.Enabled = true;
                }
                finally
                {
                    if (gotLock)
                        Monitor.Exit(_shutdownSyncObject);
                }
            }
        }


        /// <summary>
        /// Stops polling once: under the sync lock it sets the shutdown flag, stops the timer, then
        /// waits up to about 2.75 seconds in all for queued and running queries to finish. Later
        /// calls find the flag set and return at once. Queries still running when the wait ends are
        /// not cancelled.
        /// </summary>
        public void Shutdown()
        {
            bool gotLock = false;
            try
            {
                Monitor.Enter(_shutdownSyncObject, ref gotLock);

                // Repeat calls do nothing, because the flag is set before any waiting.
                if (_shutdownInProgress == false)
                {
                    _shutdownInProgress = true;

                    // Stopping is not enough by itself for a tick already running; that tick
                    // leaves the timer off because its finally checks the flag under this same
                    // lock.
                    _refreshTimer.Stop();
                    // Fixed pause before the wait loop, giving a tick already running time to see
                    // the flag.
                    Thread.Sleep(750);

                    DateTime startTimeOut = DateTime.Now;
                    // Polls the query count every 100 ms and gives up after 2000 ms; for example,
                    // if queries finish 300 ms into the loop it exits on the next check, but if
                    // one hangs the loop still ends after about two seconds.
                    while (_nQueryingThreads > 0)
                    {
                        TimeSpan timeout = DateTime.Now.Subtract(startTimeOut);

                        if (timeout.TotalMilliseconds > 2000)
                            break;

                        Thread.Sleep(100);
                    }
                }
            }
            finally
            {
                if (gotLock)
                    Monitor.Exit(_shutdownSyncObject);
            }
        }


        /// <summary>
        /// Fetches a peer's data set and copies it into a pooled NetworkDataSet that the caller
        /// must release. It returns null when shutdown has begun, when the peer returns nothing, or
        /// when the call fails. A connect failure marks the peer unable to query. For the local
        /// peer, any other failure is followed by a service check, and if the service is down this
        /// method throws LocalServiceNotRunningException for GetPeerInfo to handle.
        /// </summary>
        private NetworkDataSet GetNetworkDataSet(NetworkPeer networkPeer)
        {
            try
            {
                System.Data.DataSet tempDataSet = null;
                // No remote call is made once shutdown has started, and null is returned.
                if (_shutdownInProgress == false)
                {
                    tempDataSet = networkPeer.GetNetworkDataSet();
                }

                if (tempDataSet != null)
                {
                    // Obtain hands out a pooled instance; GetPeerInfo gives it back with
                    // NetworkDataSet.Release.
                    NetworkDataSet nds = NetworkDataSet.Obtain();  // use an object pool
                    nds.MergeExternal(tempDataSet);
                    tempDataSet.Dispose();
                    return nds;
                }
            }
            catch (MaestroLibraryConnectException)
            {
                if (TraceControl.TraceLevelSwitch.TraceError)
                    Trace.TraceError("NetworkDataCollector::GetNetworkDataSet   Cannot connect to {0}\n", networkPeer.Name);

                // Marks the peer unable to query, so the refresh loop skips it until an incoming
                // status row says its service is running again.
                networkPeer.CanQuery = false;
            }
            catch (Exception exp)
            {
                if (TraceControl.TraceLevelSwitch.TraceError)
                    Trace.TraceError("NetworkDataCollector::GetNetworkDataSet   networkPeer.Name = {0}   Exception Message: {1}\n", networkPeer.Name, exp.Message);

                // Check whether MaestroService is running locally... 
                if (networkPeer.IsLocal) // Throw an exception if we are talking to ourselves.
                {
                    // Only the local peer gets this extra check; a remote failure other than a
                    // connect error just returns null.
                    if (IsLocalMaestroServiceRunning() == false)
                    {
                        networkPeer.CanQuery = false;
                        networkPeer.PeerStatus = PeerStatus.ServiceStopped;

                        // Escapes the method; GetPeerInfo catches it by type, while in the
                        // bootstrap fetch it reaches OnRefreshTimer's general catch.
                        throw new LocalServiceNotRunningException();
                    }
                }
            }

            // Reached for every non-throwing failure and whenever no data came back.
            return null;
        }


        /// <summary>
        /// Thread-pool body for one query; the state is the peer's GUID. It looks the peer up under
        /// the reader lock and marks it as busy. It then fetches and checks the data set, saves it
        /// into the peer's store or, on a server-name mix-up, removes that GUID. Its outer finally
        /// always lowers the thread count raised when the work was queued. A GUID missing from the
        /// table is traced and skipped.
        /// </summary>
        private void GetPeerInfo(object stateInfo)
        {
            CultureSupport.UpdateCurrentUICulture();

            try
            {
                // The state is always a GUID string queued by QueryLocalService or OnRefreshTimer.
                string uniqueComputerGuid = stateInfo as String;

                // Find computer with given guid..
                NetworkPeer networkPeer = null;

                try
                {
                    _networkPeerListLock.AcquireReaderLock(STANDARD_READER_LOCK_TIMEOUT);

                    try
                    {
                        // The indexer throws KeyNotFoundException for a GUID removed since
                        // queuing; the catch below traces it and networkPeer stays null, so no
                        // query is made.
                        networkPeer = _networkPeerList[uniqueComputerGuid];
                    }
                    finally
                    {
                        _networkPeerListLock.ReleaseReaderLock();
                    }
                }
                catch (Exception exp)
                {
                    if (TraceControl.TraceLevelSwitch.TraceError)
                        Trace.TraceError("NetworkDataCollector.GetPeerInfo  Exception Message: {0}\n", exp.Message);
                }

                // From here the peer is used outside the lock; it is still reachable through this
                // reference even if it leaves the table meanwhile.
                if (networkPeer != null)
                {
                    try
                    {
                        // QueryRunning stays true until the finally at the end of this block,
                        // which is what stops the refresh loop from queuing this peer twice.
                        networkPeer.QueryRunning = true;

                        NetworkDataSet networkDataSet = GetNetworkDataSet(networkPeer);

                        try
                        {
                            bool serverNameMixup = false;

                            if (networkDataSet != null)
                            {
                                if (!networkPeer.IsLocal)
                                {
                                    if (networkDataSet.ExtendedProperties.Contains("ServerNameMixup"))
                                    {
                                        // A remote peer flags the mix-up with the extended
                                        // property "ServerNameMixup" set to the text "true"; any
                                        // other value counts as no mix-up.
                                        serverNameMixup = networkDataSet.ExtendedProperties["ServerNameMixup"].ToString() == "true";

                                        if (serverNameMixup && TraceControl.TraceLevelSwitch.TraceInfo)
                                            Trace.TraceInformation("NetworkDataCollector.GetPeerInfo  Server mix-up detected on {0}\n", networkPeer.Name);
                                    }

                                    // To avoid cross server server-name conflict... fix the IP address before storing
                                    if (serverNameMixup == false && networkDataSet.Computers.Count > 0)
                                    {
                                        try
                                        {
                                            // Replaces the IP of the first Computers row with the
                                            // first address DNS gives for the peer name; a failed
                                            // lookup is only traced and the reported IP is kept.
                                            IPAddress[] ipAddress = Dns.GetHostAddresses(networkPeer.Name);
                                            networkDataSet.Computers[0].IpAddress = ipAddress[0].ToString();
                                        }
                                        catch (Exception exp)
                                        {
                                            if (TraceControl.TraceLevelSwitch.TraceWarning)
                                                Trace.TraceWarning("NetworkDataCollector.GetPeerInfo  Could not resolve IP address for peer {0}   Exception Message: {1}\n", networkPeer.Name, exp.Message);
                                        }
                                    }
                                }

                                if (networkPeer.IsLocal)
                                {
                                    // Only the local peer's data feeds the shared table and the
                                    // print manager; remote data is saved to the peer's own store
                                    // below but does not change the table here.
                                    UpdateNetworkPeerList(networkDataSet, false);   // This call is necessary to allow local computer to show up on tree
                                    PrintManagerProxy.UpdateIpAddressTable(networkDataSet);   // This call allows the print manager to support UNC printers behind a NAT.
                                }
                            }

                            // On a mix-up the peer's GUID is handed to MainForm for removal and
                            // this data set is not saved.
                            if (serverNameMixup)
                            {
                                if (TraceControl.TraceLevelSwitch.TraceInfo)
                                    Trace.TraceInformation("NetworkDataCollector.GetPeerInfo  Calling MainForm.Instance.RemoveComputers to remove {0}\n", networkPeer.Name);

                                List<string> computers = new List<string>();
                                computers.Add(uniqueComputerGuid);

                                MainForm.Instance.RemoveComputers(computers);
                            }
                            else
                            {
                                // Save received data into local data store...
                                // save contents of networkDataSet into local network data store... 

                                // To make this thread safe... don't lock down the entire network peer list here... i.e. block 
                                // other threads from getting peer info... just lock down the peer to whom one is speaking.
                                SaveRetrievedData(uniqueComputerGuid, networkPeer, networkDataSet);
                                // The completion time is stamped only after a save; it is also set
                                // when the fetch returned null, because SaveRetrievedData still
                                // runs then.
                                networkPeer.PreviousQueryCompletionTime = DateTime.UtcNow;
                            }
                        }
                        finally
                        {
                            // The pooled set goes back to the pool on every path, including when
                            // saving throws.
                            if (networkDataSet != null)
                                NetworkDataSet.Release(networkDataSet);
                        }
                    }
                    catch (LocalServiceNotRunningException)
                    {
                        try
                        {
                            try
                            {
                                Program.ApplicationEventLog.WriteEntry("Local service is not running", EventLogEntryType.Warning);
                            }
                            catch
                            {
                                // Do nothing: can't write to the event log even though it's not supposed to happen...
                            }

                            ShowServiceNotRunningMessage();

                            // The offline notice names the local host and is shown at once, while
                            // ShowServiceNotRunningMessage above stays quiet during the startup
                            // grace period.
                            string format = string.Format(Maestro.Application.Properties.Resources.computerIsOffline, _localHostUpperInvariant);
                            MainForm.Instance.NotifyComputerInformationEvent(_localHostUpperInvariant, format);

                            // We set the peerStatus to ServiceStopped form ServiceRunning.  
                            // Need to tweak the local network data store...(SaveRetrievedData will do when GetPeerInfo() got called again)
                            NetworkDataSet networkDataSet = NetworkDataSet.Obtain();

                            try
                            {
                                try
                                {
                                    // Locks the local store itself, the same object
                                    // SaveRetrievedData locks, so this status change can't
                                    // interleave with a save.
                                    NetworkDataSet localNetworkDataSet = _localPeer.NetworkDataSet;
                                    lock (localNetworkDataSet)
                                    {
                                        // The row is looked up in the freshly obtained pooled set;
                                        // only when a row comes back is it set to ServiceStopped
                                        // and upserted into the local store.
                                        NetworkDataSet.ComputersRow localComputersRow = DataManager.Instance.GetComputersRow(_localHostGuid, networkDataSet);

                                        if (localComputersRow != null)
                                        {
                                            localComputersRow.Status = PeerStatus.ServiceStopped.ToString();

                                            localNetworkDataSet.Computers.LoadDataRow(localComputersRow.ItemArray, System.Data.LoadOption.Upsert);
                                        }
                                    }
                                }
                                catch (Exception exp)
                                {
                                    if (TraceControl.TraceLevelSwitch.TraceError)
                                        Trace.TraceError("NetworkDataCollector::GetPeerInfo    Error while change local service's status to \"Stopped\".  Exception Message: {0}\n", exp.Message);
                                }
                            }
                            finally
                            {
                                if (networkDataSet != null)
                                    NetworkDataSet.Release(networkDataSet);
                            }

                            // Resetting the local timestamp sets it back to its minimum date, so
                            // the next successful fetch starts from there.
                            _localPeer.ResetTimestamp();
                        }
                        catch (Exception exp)
                        {
                            if (TraceControl.TraceLevelSwitch.TraceError)
                                Trace.TraceError("NetworkDataCollector::GetPeerInfo    Error while handling LocalServiceNotRunningException  Exception Message: {0}\n", exp.Message);
                        }
                    }
                    catch (KeyNotFoundException exp)
                    {
                        if (TraceControl.TraceLevelSwitch.TraceError)
                            Trace.TraceError("NetworkDataCollector::GetPeerInfo    This should never happen.  Check me out!!! Exception Message: {0}\n", exp.Message);
                    }
                    catch (Exception exp)
                    {
                        if (TraceControl.TraceLevelSwitch.TraceError)
                            Trace.TraceError("NetworkDataCollector::GetPeerInfo    Peer Name = {0}  Exception Message: {1}\n", networkPeer.Name, exp.Message);
                    }
                    finally
                    {
                        // Cleared on every path, so the refresh loop may queue this peer again on
                        // a later tick.
                        networkPeer.QueryRunning = false;
                    }
                }
            }
            finally
            {
                // Balances the Interlocked.Increment done when this work item was queued, even if
                // the lookup failed or an exception escaped.
                Interlocked.Decrement(ref _nQueryingThreads);
            }
        }


        /// <summary>
        /// Merges src into the peer's own data store under a lock on that store. Every row of every
        /// non-empty table is upserted into the table of the same name. Then the peer's
        /// ComputerStatus row, found by peerGuid, has its response times set to now. A missing
        /// status row is created only when the peer's last response update is more than 60 seconds
        /// old. Nothing is written once shutdown has begun.
        /// </summary>
        private void SaveRetrievedData(string peerGuid, NetworkPeer networkPeer, NetworkDataSet src)
        {
            // The peer's store is the lock object here, in GetPeerInfo's stopped-status update and
            // anywhere else that locks it, so all writers to one peer's store are serialised.
            NetworkDataSet dst = networkPeer.NetworkDataSet;

            if (_shutdownInProgress == false)
            {
                // Only this peer's store is locked, so saves for different peers can run at the
                // same time.
                lock (dst)
                {
                    // A null src skips the merge but still refreshes the status row below, so a
                    // query with no data still counts as a response.
                    if (src != null)
                    {
                        foreach (System.Data.DataTable table in src.Tables)
                        {
                            if (table.Rows.Count > 0)
                            {
                                foreach (System.Data.DataRow row in table.Rows)
                                {
                                    // Upsert matches rows by the target table's primary key,
                                    // updating a row with the same key and adding one otherwise; a
                                    // table name missing from dst makes the indexer return null
                                    // and the call throw.
                                    dst.Tables[table.TableName].LoadDataRow(row.ItemArray, System.Data.LoadOption.Upsert);
                                }
                            }
                        }
                    }

                    // Handle the possibility that local peer might be malfunctioning, and "updates" to local data store get dropped...
                    // and the contents of the local data store becomes stale and therefore useless...

                    NetworkDataSet.ComputerStatusRow localComputerStatusRow = dst.ComputerStatus.FindByComputerGuid(peerGuid);
                    bool addNewRow = false;
                    DateTime utcNow = DateTime.UtcNow;

                    // A missing status row is rebuilt only after at least one earlier update; a
                    // peer whose LastResponseTimeUpdatedAt is still DateTime.MinValue gets no row
                    // and no timestamp change here.
                    if (localComputerStatusRow == null && networkPeer.LastResponseTimeUpdatedAt != DateTime.MinValue)
                    {
                        TimeSpan timeSpan = utcNow.Subtract(networkPeer.LastResponseTimeUpdatedAt);

                        // For example, a last update 90 seconds ago creates a new row stamped now;
                        // one 30 seconds ago does nothing, and the timestamps stay as they are
                        // until the row turns up or 60 seconds pass.
                        if (timeSpan.TotalSeconds > 60)  // 60 seconds is completely arbitrary...
                        {
                            localComputerStatusRow = dst.ComputerStatus.NewComputerStatusRow();
                            localComputerStatusRow.ComputerGuid = peerGuid;
                            addNewRow = true;
                        }
                    }

                    // Existing rows, and rows just created, both get the current UTC time, and the
                    // peer remembers when it was last updated for the 60-second check above.
                    if (localComputerStatusRow != null)
                    {
                        localComputerStatusRow.LastResponseTimeUTC = utcNow;
                        localComputerStatusRow.LastUpdatedTicks = DateTime.UtcNow.Ticks;
                        networkPeer.LastResponseTimeUpdatedAt = utcNow;
                    }

                    // The new row is added only after its fields are filled, so it enters the
                    // table complete.
                    if (addNewRow)
                        dst.ComputerStatus.AddComputerStatusRow(localComputerStatusRow);
                }
            }
        }


        /// <summary>
        /// Private signal thrown by GetNetworkDataSet when the local peer fails and the local
        /// service check says it is down; GetPeerInfo catches it by type to show notices and mark
        /// the local status stopped.
        /// </summary>
        private class LocalServiceNotRunningException : ApplicationException
        {
            public LocalServiceNotRunningException()
                : base()
            { }
        }
    }
}
