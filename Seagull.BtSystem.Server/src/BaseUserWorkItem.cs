using System;
using System.Data.Common;
using System.Threading;

using Seagull.BtSystem;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.Network;
using Seagull.BtSystem.Security;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Enables callbacks for workers on the system thread pool.
    /// </summary>
    /// <remarks>
    /// It is important that this class implement a backing
    /// store to allow the object to be serialized!
    /// </remarks>
    [Serializable]
    public abstract class BaseUserWorkItem : IUserWorkItem
    {
        public abstract int DataSize { get; }
        public abstract string MessagePrefix { get; }

        #region Private fields

        /// <summary>
        /// With a limit of 1, RetryLimitExceeded becomes true after the second failed attempt that
        /// has a working connection (1 &gt; 1 is false, 2 &gt; 1 is true).
        /// </summary>
        private const int cnDefaultRetryLimit = 1;
        protected int m_retryLimit = cnDefaultRetryLimit;
        protected TimeSpan m_retryTimeout = TimeSpan.FromMilliseconds(500d);

        /// <summary>
        /// Connection and exception state are not serialized. A deserialized item starts with a
        /// null connection and no recorded exception.
        /// </summary>
        [NonSerialized]
        protected EntityConnection m_connection = null;

        [NonSerialized]
        protected Exception m_opException;

        /// <summary>
        /// When running, contains the exception associated
        /// with the most recent attempt to run.
        /// </summary>
        [NonSerialized]
        protected Exception m_opPrevException;

        protected bool m_complete;
        protected bool m_retryMode;
        protected int m_numRetries = 0;

        #endregion

        #region Public Properties

        public bool Complete { get { return m_complete;} }
        /// <summary>
        /// This is true only after at least one failure, and only while further retries are still
        /// allowed.
        /// </summary>
        public bool IsInRetryMode { get { return (m_retryMode && !this.RetryLimitExceeded); ; } }
        
        public int RetryCount { get { return m_numRetries; } }
        public int RetryLimit { get { return m_retryLimit; } set { m_retryLimit = value; } }
        public TimeSpan RetryTimeout { get { return m_retryTimeout; } set { m_retryTimeout = value; } }

        public bool RetryLimitExceeded
        {
            get
            {
                // If not in retry node, then
                //   by definition we never ran.
                // If the connection is broken,
                //   retry limit does not apply.
                if (!m_retryMode)
                {
                    // An item that has never failed reports the limit as exceeded, so it is not
                    // treated as pending a retry.
                    return true;
                }

                if (EntityException.IsConnectionBroken(m_opException))
                {
                    // While the connection is broken, retries are unlimited, because those
                    // failures are never counted.
                    return false;
                }

                return m_numRetries > m_retryLimit;
            }
        }

        public Exception OpException { get { return m_opException; } }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Derived classes must implement, attempts operation in its concrete type.
        /// </summary>
        /// <param name="stateInfo"></param>
        protected abstract bool Execute(Object stateInfo);
        
        /// <summary>
        /// FIRST attempts the opertion. If that fails stores the exception
        /// through the OpException property, sets the retry mode and
        /// increments the number of retries.
        /// </summary>
        /// <param name="stateInfo"></param>
        public void CallbackMethod(Object stateInfo)
        {
            try
            {
                // Clearing the exception first means a successful run leaves OpException null.
                m_opException = null;
                
                m_complete = Execute(stateInfo);
                     
            }
            catch (Exception ex)
            {
                m_complete = false;
                m_opException = ex;

                // A repeat of the same broken-connection error during retries is not logged again,
                // and caches are not cleared again, which avoids a flood on each retry.
                if (!IsInRetryMode || !EntityException.IsConnectionBroken(m_opException) || !EntityException.IsSameSqlException(m_opPrevException, m_opException))
                {
                    // Reset client caches on a system level since data may have chanted in DB
                    DataServiceSingleton.ClearAllCaches();
                    LogException();
                }
                
                // The exception is kept so the next failure can be compared with this one.
                m_opPrevException = m_opException;
            }
            finally
            {
                if (m_connection != null)
                {
                    // The connection is disposed on both success and failure, so each attempt has
                    // to open its own connection.
                    m_connection.Dispose();
                    m_connection = null;
                }

                // Any failure, whether thrown or a false result, enters retry mode. A success
                // leaves the retry state as it was.
                if (!m_complete)
                {
                    EnterRetryMode();
                }
            }
        }

        public virtual void LogException()
        {
            if (m_opException == null)
            {
                return ;
            }

            DbSchemaVersionException schemaException = m_opException as DbSchemaVersionException;
            if (schemaException != null)
            {
                // Schema mismatch errors are logged only to a non-database sink, and only until
                // ErrorsLogged becomes true.
                if (!DbSchemaVersion.ErrorsLogged)
                {
                    DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_DB_VERSION_MISMATCH, DataServiceTrace.CategoryBtSystemService, schemaException);
                    DbSchemaVersion.IncrLogCount();
                }

                return ;
            }

            DbDeadlockReporter deadlockReporter = DbDeadlockReporter.Instance;
            // Writes to the database log only when the connection works and the exception permits
            // it. Otherwise the non-database trace is used.
            if (!EntityException.IsConnectionBroken(m_opException) && EntityException.IsLogToDb(m_opException))
            {
                if (deadlockReporter.IsDeadlockException(m_opException))
                {
                    // ReportDeadlock decides whether this deadlock is reported. A false result
                    // suppresses the warning.
                    if (deadlockReporter.ReportDeadlock(m_opException))
                    {
                        DataServiceTrace.TraceWarning(MsgNum.IDS_DB_DEADLOCK_DETECTED, DataServiceTrace.CategoryBtSystemService, BtStringResources.BtStrings.IDS_DB_DEADLOCK);
                    }
                }
                else
                {
                    DataServiceTrace.TraceError(MsgNum.IDS_DB_ERROR_WRITE_EVENT, DataServiceTrace.CategoryBtSystemService, m_opException);
                }
            }
            else
            {
                if (deadlockReporter.IsDeadlockException(m_opException))
                {
                    if (deadlockReporter.ReportDeadlock(m_opException))
                    {
                        DataServiceTrace.TraceWarningNoDb(MsgNum.IDS_DB_DEADLOCK_DETECTED, DataServiceTrace.CategoryBtSystemService, BtStringResources.BtStrings.IDS_DB_DEADLOCK);
                    }
                }
                else
                {
                    DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_DB_ERROR_CANT_WRITE_EVENT, DataServiceTrace.CategoryBtSystemService, m_opException);
                }
            }
            return ;
        }

        public virtual void LogErrorMessage(string sMessage)
        {
            // Logging to the database is skipped when the last failure points at the database
            // itself.
            if (EntityException.IsConnectionBroken(m_opException) || !EntityException.IsLogToDb(m_opException))
            {
                // Log against a likely failure cause
                DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_LOG_ERROR_NO_DB, MessagePrefix + sMessage);
                return;
            }
            try
            {
                DataServiceTrace.TraceError(MsgNum.IDS_LOG_ERROR, DataServiceTrace.CategoryBtSystemService, MessagePrefix + sMessage);
            }
            catch (Exception)
            {
                // At least try again and see if entering in no DB mode works.
                DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_LOG_ERROR_FALLBACK_NO_DB, MessagePrefix + sMessage);
            }
            
        }
        
        /// <summary>
        /// Allows access to CallbackMethod as the callback without allowing
        /// the derived class to be polluted with the use of Delegates.
        /// </summary>
        /// <returns></returns>
        public WaitCallback GetCallback()
        {
            return new WaitCallback(CallbackMethod);
        }

        /// <summary>
        /// Puts the object in a mode where the work is retried upon failure
        /// until either the number of retries exceed the retry limit
        /// or the operation succeeds.
        /// </summary>
        protected virtual void EnterRetryMode()
        {
            m_retryMode = true;

            if (!EntityException.IsConnectionBroken(m_opException))
            {
                // Broken-connection failures do not count toward the retry limit.
                m_numRetries++;
            }
        }

        protected virtual void CancelRetryMode()
        {
            m_retryMode = false;
        }

        #endregion
    }
}
