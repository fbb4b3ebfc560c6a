using System;
using System.Threading;
using Seagull.BtSystem;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.Network;
using Seagull.BtSystem.Support;
using Seagull.Framework.Utility;


namespace Seagull.BtSystem.Server
{
     #region DbMaintenanceOwner
    /// <summary>
    /// A start point in to all db maintenance functionality.
    /// DbMaintenanceOwner provides the ablility to any host to assume ownership by inspecting
    /// and modifying the a record in the database as a singleton.
    /// In addition, any reads of local database Maintenance plans and execution of arbitrates
    /// access to the database.
    /// </summary>
    internal sealed class DbMaintenanceOwner
    {
        #region Private fields

        /// <summary>
        /// An eagerly created singleton. Every member below serializes access to the database state
        /// through the shared _dbLock.
        /// </summary>
        private static readonly DbMaintenanceOwner _instance = new DbMaintenanceOwner();

        /// <summary>
        /// This object's state is not expected to change - therefore we're not locking on it.
        /// </summary>
        private static volatile DbMaintenanceOwnerCommand _dbInterface = new DbMaintenanceOwnerCommand();

        private static object _dbLock = new object();

        private string _previousHostName = string.Empty;
        private string _currentHostName = string.Empty;
        private bool _hostNameChange = false;

        #endregion
        #region Public Properties

        public static DbMaintenanceOwner Instance
        {
            get { return _instance; }
        }

        #region Info from db - protected by locking entire class and coordinating calls with _dbInterface.Refresh()

        /// <summary>
        /// This relates to the host where the service is running, not where the UI is running.
        /// This is in accordance with the overall architectural goal of only having one database
        /// maintenance processes, regardless of the number of hosts interacting with a single database
        /// running BarTender System service.
        /// </summary>
        public bool IsPrimaryMaintenanceHost { get; private set; }

        public bool IsLocked
        {
            get
            {
                bool bLockTaken = false;
                bool bVal;
                try
                {
                    // The lock is taken through the ref-flag overload, so the finally block
                    // releases it only if it was really acquired.
                    Monitor.Enter(_dbLock, ref bLockTaken);

                    bVal = _dbInterface.Locked;
                }
                finally
                {
                    if (bLockTaken)
                    {
                                    Monitor.Exit(_dbLock);
                    }
                }
                return bVal;
            }
        }

        public bool IsLockerLocalHost
        {
            get
            {
                bool bLockTaken = false;
                bool bVal;
                try
                {
                    Monitor.Enter(_dbLock, ref bLockTaken);

                    // Compares against the name cached by UpdateHostName. The value is only
                    // current after InitializeSelfAsPrimary or Refresh has run.
                    bVal = _dbInterface.LockHost == _currentHostName;
                }
                finally
                {
                    if (bLockTaken)
                    {
                                    Monitor.Exit(_dbLock);
                    }
                }
                return bVal;
            }
        }

        /// <summary>
        /// This doesn't seem to be useful yet because the way the work is put on the queue,
        /// by the time the logic is executed the primary host may be given back to the 
        /// original primary host.
        /// </summary>
        public bool IsLockerPrimaryHost
        {
            get
            {
                bool bLockTaken = false;
                bool bVal;
                try
                {
                    Monitor.Enter(_dbLock, ref bLockTaken);

                    // Compares the two host fields from the last ReadInfo. It does not look at the
                    // local host.
                    bVal = _dbInterface.PrimaryHost == _dbInterface.LockHost;
                }
                finally
                {
                    if (bLockTaken)
                    {
                                    Monitor.Exit(_dbLock);
                    }
                }
                return bVal;
            }
        }


        public bool IsEnabled
        {
            get
            {
                bool bLockTaken = false;
                bool bVal;
                try
                {
                    Monitor.Enter(_dbLock, ref bLockTaken);

                    bVal = _dbInterface.Enabled;
                }
                finally
                {
                    if (bLockTaken)
                    {
                                    Monitor.Exit(_dbLock);
                    }
                }
                return bVal;
            }
        }

        public DateTime LastLockTimeUTC
        {
            get
            {
                bool bLockTaken = false;
                DateTime bVal;
                try
                {
                    Monitor.Enter(_dbLock, ref bLockTaken);

                    bVal = _dbInterface.LockTimeUTC;
                }
                finally
                {
                    if (bLockTaken)
                    {
                                    Monitor.Exit(_dbLock);
                    }
                }
                return bVal;
            }
        }

        public DateTime ServerTime
        {
            get
            {
                bool bLockTaken = false;
                DateTime bVal;
                try
                {
                    Monitor.Enter(_dbLock, ref bLockTaken);

                    bVal = _dbInterface.DbServerTime;
                }
                finally
                {
                    if (bLockTaken)
                    {
                                    Monitor.Exit(_dbLock);
                    }
                }
                return bVal;
            }
        }

        public DateTime ServerTimeUTC
        {
            get
            {
                bool bLockTaken = false;
                DateTime bVal;
                try
                {
                    Monitor.Enter(_dbLock, ref bLockTaken);

                    bVal = _dbInterface.DbServerTimeUTC;
                }
                finally
                {
                    if (bLockTaken)
                    {
                                    Monitor.Exit(_dbLock);
                    }
                }
                return bVal;
            }
        }

        public DateTime LockHostHeartbeat
        {
            get
            {
                bool bLockTaken = false;
                DateTime bVal;
                try
                {
                    Monitor.Enter(_dbLock, ref bLockTaken);

                    bVal = _dbInterface.LockHeartbeatTimeUTC;
                }
                finally
                {
                    if (bLockTaken)
                    {
                                    Monitor.Exit(_dbLock);
                    }
                }
                return bVal;
            }
        }

        public string LockHost
        {
            get
            {
                bool bLockTaken = false;
                string sVal;
                try
                {
                    Monitor.Enter(_dbLock, ref bLockTaken);

                    sVal = _dbInterface.LockHost;
                }
                finally
                {
                    if (bLockTaken)
                    {
                                    Monitor.Exit(_dbLock);
                    }
                }
                return sVal;
            }
        }

        /// <summary>
        /// Was the state synchronized with the database on this iteration
        /// </summary>
        public bool WasRefreshed { get; private set; }

        #endregion

        #endregion

        #region c'tors
        /// <summary>
        /// Private default c'tor
        /// </summary>
        private DbMaintenanceOwner() { }
        #endregion

        #region Public methods

        #region Functions used in calculations

        public static int GetTimeOffset(string str)
        {
            int iCalculatedHash = StringUtility.CalcHashCode(str);

            // Add at least 60 seconds (plus upto 4 more minutes) to target time  
            // as a function of the name as a hash code.           
            int iSign = 1;
            if (iSign * iCalculatedHash < 0)
            {
                iSign = -1;
            }

            // MulDiv scales the hash into the range -240..240. iSign flips a negative result, so
            // the return value is always between 60 and 300 seconds. For example, a hash of
            // int.MaxValue/2 gives 60 + 119 = 179, and int.MinValue gives 60 + 240 = 300.
            return 60 + iSign * MulDiv(iCalculatedHash, 240, int.MaxValue);
        }

        public static int MulDiv(int number, int numerator, int denominator)
        {
            // Multiplying in long avoids int overflow. The division truncates toward zero, and a
            // zero denominator throws DivideByZeroException.
            return (int)(((long)number * (long)numerator) / denominator);
        }

        #endregion Functions used in calculations

        /// <summary>
        /// Executed only once during initialization, this function does the initial
        /// interaction with the database and sets an initial state. It overwrites any
        /// previous state.
        /// </summary>
        /// <returns>False == Table in db not correct or empty</returns>
        public bool InitializeSelfAsPrimary()
        {
            bool bLockTaken = false;
            bool bVal;
            try
            {
                Monitor.Enter(_dbLock, ref bLockTaken);

                // The local host name must be cached before the owner table is written, so the
                // table records the current name.
                this.UpdateHostName();
                bVal = _dbInterface.InitializeOwnerTable();
            }
            finally
            {
                if (bLockTaken)
                {
                                Monitor.Exit(_dbLock);
                }
            }

            return bVal;
        }

        /// <summary>
        /// Uses _dbInterface to try and set itself as the database object owner
        /// </summary>
        /// <returns></returns>
        public bool BecomePrimary(bool force)
        {
            object syncObj = _dbLock;
            bool bLockTaken = false;
            try
            {
                Monitor.Enter(syncObj, ref bLockTaken);
                // This is the cached flag from the last Refresh. The database is not queried again
                // while this host believes it is primary.
                if (this.IsPrimaryMaintenanceHost)
                {
                    // Are we already primary - then of course we're still the primary
                    return true;
                }

                bool bVal = _dbInterface.BecomePrimary(force);
                if (!bVal)
                {
                    return false;
                }
                string sMessage = string.Format(
                    "Host: {0} assuming Maintenance Ownership at: {1}",
                    Support.Utils.SimpleHostName, DateTime.Now.ToLongTimeString());
                DataServiceTrace.TraceInformation(
                    MsgNum.IDS_MNT_OWNER_ASSUMED,
                    "BarTender System Maintenance",
                    sMessage);

                // Make sure the Dbwe think we're the host in this OnIdle()
                return this.Refresh();
            }
            finally
            {
                if (bLockTaken)
                {
                                Monitor.Exit(syncObj);
                }
            }
        }

        /// <summary>
        /// Set whether maintenance operations on behalf of this, or any host will occur.
        /// </summary>
        /// <param name="onOff"></param>
        /// <returns></returns>
        public bool EnableMaintenance(bool onOff)
        {
            bool bLockTaken = false;
            bool bVal;
            try
            {
                Monitor.Enter(_dbLock, ref bLockTaken);

                bVal = _dbInterface.EnableMaintenance(onOff);
            }
            finally
            {
                if (bLockTaken)
                {
                                Monitor.Exit(_dbLock);
                }
            }
            return bVal;
        }

        /// <summary>
        /// Lock out maintenance operations on behalf of this host.
        /// </summary>
        /// <param name="onOff"></param>
        /// <returns></returns>
        public bool LockMaintenance(bool onOff, bool force)
        {
            bool bLockTaken = false;
            bool bVal;
            try
            {
                Monitor.Enter(_dbLock, ref bLockTaken);

                bVal = _dbInterface.Lock(onOff, force);
            }
            finally
            {
                if (bLockTaken)
                {
                                Monitor.Exit(_dbLock);
                }
            }
            return bVal;
        }

        /// <summary>
        /// Primary maintenance iteration function
        /// </summary>
        /// <returns></returns>
        public bool Refresh()
        {
        // _dbLock is a reentrant Monitor, so BecomePrimary can call Refresh while already holding
        // it.
        object syncObj = _dbLock;
            bool bLockTaken = false;
            bool bVal;
            try
            {
                Monitor.Enter(syncObj, ref bLockTaken);

                // read from db info related to maintenance
                bVal = _dbInterface.ReadInfo();
                if (!bVal)
                {
                    return false;
                }

                // If the server time cannot be read, WasRefreshed and IsPrimaryMaintenanceHost
                // keep their previous values.
                if (!this.RefreshDbServerTime())
                {
                    return false;
                }

                this.WasRefreshed = true;

                // The result of ResolveHostName becomes the return value, but the primary flag is
                // still recomputed from the record that was read.
                bVal = ResolveHostName();

                this.IsPrimaryMaintenanceHost = _currentHostName == _dbInterface.PrimaryHost;
            }
            finally
            {
                if (bLockTaken)
                                Monitor.Exit(syncObj);
            }
            return bVal;
        }

        /// <summary>
        /// If we are primary maintenance host
        /// </summary>
        /// <returns></returns>
        public bool SendHeartbeatUpdate()
        {
            bool bLockTaken = false;
            object syncObj = _dbLock;
            try
            {
                Monitor.Enter(syncObj, ref bLockTaken);

                // A host that is not primary reports success without touching the database, so
                // callers do not treat it as a failure.
                if (!this.IsPrimaryMaintenanceHost)
                {
                    return true;
                }

                return _dbInterface.UpdateHeartbeat();
            }
            finally
            {
                if (bLockTaken)
                {
                                Monitor.Exit(syncObj);
                }
            }
        }

        #region Database host name management

        /// <summary>
        /// Retrieve the current host name - if it differs from previously retrieved host name
        /// indicate that a host name change is detected
        /// </summary>
        public void UpdateHostName()
        {
            _hostNameChange = false;

            _currentHostName = Support.Utils.SimpleHostName;

            // The first call only records the name. A change is flagged only when a previously
            // stored name differs from the current one.
            if (string.IsNullOrEmpty(_previousHostName) || _previousHostName == _currentHostName)
            {
                return ;
            }

            _hostNameChange = true;
        }
        #endregion


        #region Database maintenance plan verfication/validation

        public bool CanRunScheduledMaintenance(bool refresh)
        {
            if (refresh && !this.Refresh())
            {
                return false;
            }
            // Requires both the global enabled flag and ownership by this host. When refresh is
            // false, both values come from the last refresh.
            return this.IsEnabled && this.IsPrimaryMaintenanceHost;
        }
        /// <summary>
        /// Because a oneshot maintenance plan has to be dispatched through the network
        /// from the UI we already have the UI user's authentication to user as the context to run in.
        /// But we still need to check whether the database is "locked" meaning the administrator
        /// has chosen to prevent any database maintenance at this time.
        /// </summary>
        /// <returns></returns>
        public bool CanRunOneShotMaintenance(bool refresh)
        {
            if (refresh && !this.Refresh())
            {
                return false;
            }

            return !this.IsLocked;
        }

        #endregion

        #endregion Public methods end.

        #region Non-public methods

        private bool RefreshDbServerTime()
        {
            // read the time in the database in both local time and utc time
            bool bVal = _dbInterface.ReadDbServerTime();
            if (bVal)
            {
                RemoteMaintenanceCalc calc = RemoteMaintenanceCalc.Instance;
                // Feeds the database clock into RemoteMaintenanceCalc, so schedules are computed
                // against server time rather than local time.
                calc.Update(_dbInterface.DbServerTimeUTC, _dbInterface.DbServerTime);
            }

            return bVal;
        }

        private bool ResolveHostName()
        {
            this.UpdateHostName();

            if (!_hostNameChange)
            {
                // The current name becomes the previous one only here, or after a successful
                // forced takeover.
                _previousHostName = _currentHostName;
                return true ;
            }

            bool bIsUpdated = false; 

            // Someone else is still the owner of the database maintenance lock
            // and transferring ownership takes time or may never happen, so just
            // take ownership.
            if (_dbInterface.PrimaryHost == _previousHostName)
            {
                bIsUpdated = _dbInterface.BecomePrimary(true);
            }
            else
            {
                bIsUpdated = true;
            }
            
            if (bIsUpdated)
            {
                _previousHostName = _currentHostName;
                _hostNameChange = false;
            }
            // If the takeover failed, the change stays flagged and
            // the next Refresh tries again.
            return bIsUpdated;
        }
        #endregion Nonpublic methods end.

    }
    #endregion DbMaintenanceOwner
}
