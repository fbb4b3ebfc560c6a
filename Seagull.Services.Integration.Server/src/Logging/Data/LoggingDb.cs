/*
 * Wraps a single MessagesTable created in the constructor and exposes it through Messages, with
 * two ClearMessages overloads that hand their filter values on to it.
 */
using System;

namespace Seagull.Services.Integration.Server.Logging.Data
{
    public class LoggingDb
    {
        private MessagesTable _messagesTable;

        /// <summary>
        /// Constructor
        /// </summary>
        public LoggingDb()
        {
            _messagesTable = new MessagesTable();
        }

        #region Public properties
        public MessagesTable Messages { get { return _messagesTable; } }
        #endregion Public properties

        public void ClearMessages()
        {
            // The parameterless overload passes Guid.Empty and null as the integration and
            // instance-name filter values.
            Guid integrationGUIDToClear = Guid.Empty;
            string serviceSourceInstanceNameToClear = null;
            ClearMessages(integrationGUIDToClear, serviceSourceInstanceNameToClear);
        }

        public void ClearMessages(Guid integrationGUID, string serviceSourceInstanceName)
        {
            Messages.ClearMessages(integrationGUID, serviceSourceInstanceName);
        }
    }
}
