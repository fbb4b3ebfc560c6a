using System;

using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// Base of the loggers that store a part of a print job's summary: Lookup finds the row,
    /// Store saves it (when not found) and Update rewrites it, each through SafeOperation on
    /// the logger's connection, which a child logger shares with its parent.
    /// </summary>
    internal abstract class BaseLogger
    {
        protected EntityConnection m_connection;
        protected FormatSummaryType m_xmlSummary;

        protected BaseLogger()
        {
        }

        protected BaseLogger(BaseLogger parent)
        {
            m_connection = parent.m_connection;
            m_xmlSummary = parent.m_xmlSummary;
        }

        public FormatSummaryType Summary { get { return m_xmlSummary; } set { m_xmlSummary = value; } }

        public abstract bool CreateEntities();
        protected abstract bool LookupOperation(object clientData);
        protected abstract bool StoreOperation(object clientData);
        protected abstract bool UpdateOperation(object clientData);
        protected abstract bool PopulateEntitiesForLookup();
        protected abstract bool PopulateEntitiesForStore();
        protected abstract bool PopulateEntitiesForUpdate();

        public virtual bool Lookup(bool bHandleExceptions)
        {
            return Run(PopulateEntitiesForLookup, LookupOperation, bHandleExceptions);
        }

        public virtual bool Store(bool bHandleExceptions)
        {
            return Run(PopulateEntitiesForStore, StoreOperation, bHandleExceptions);
        }

        public virtual bool Update(bool bHandleExceptions)
        {
            return Run(PopulateEntitiesForUpdate, UpdateOperation, bHandleExceptions);
        }

        private bool Run(Func<bool> populate, EntityOperation operation, bool bHandleExceptions)
        {
            try
            {
                return populate() && SafeOperation(operation, null);
            }
            catch (Exception ex)
            {
                if (!bHandleExceptions)
                    throw;
                LogErrorMessage(ex.Message);
                return false;
            }
        }

        /// <summary>Runs the operation with the connection open; an entity error is logged and answers false.</summary>
        protected bool SafeOperation(EntityOperation operation, object clientData)
        {
            try
            {
                if (!m_connection.IsOpen)
                    m_connection.Open();
                return operation(clientData);
            }
            catch (EntityException ex)
            {
                LogErrorMessage(ex.Message);
                return false;
            }
        }

        protected virtual void LogErrorMessage(string sMessage)
        {
            DataServiceTrace.TraceErrorNoDb(MsgNum.ID_UPDATING_SERVER_CONFIG_ERROR, sMessage, null);
        }
    }
}
