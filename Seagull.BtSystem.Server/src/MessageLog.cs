/*
 * Accepts log messages through a remoting object and turns each one into a work item queued on a
 * JobThreadManager, so the database write happens later on a job thread. TraceMessageWorkItem
 * carries the message fields directly, while MessageXmlWorkItem carries an XML document that is
 * parsed at execution time. Both Execute methods first look the message up by its GUID and return
 * success when it is already stored. Otherwise they resolve string, application and server ids and
 * save one message log row inside a transaction. Their DataSize estimates feed the job queue's
 * memory limit, and both types are serializable so queued items can be written to and read back
 * from spill files.
 */
using System;
using System.Runtime.Remoting.Lifetime;

using Seagull.BtSystem;
using Seagull.BtSystem.Support;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.DataAccess;

namespace Seagull.BtSystem.Server
{
    #region TraceMessageWorkItem
    /// <summary>
    /// Work item for a trace message passed as separate fields; the severity, type and response
    /// defaults apply only when those setters are not called.
    /// </summary>
    [Serializable]
    class TraceMessageWorkItem : BaseUserWorkItem
    {
        private System.Guid m_instanceGuid = System.Guid.Empty;
        private string m_severity = "Information";
        private string m_type = "Miscellaneous";
        private string m_response = "Ignore";
        private System.Guid m_messageGuid;
        private string m_text;
        private string m_appName;
        private string m_appVersion;
        private MsgNum m_id;
        private int m_appVersionId;
        private int m_appVersionMajor;
        private int m_appVersionMinor;
        private int m_appVersionBuild;
        private int m_instancePid;
        private DateTime m_dateTime;
        private DateTime m_utc;

        public TraceMessageWorkItem() { }
        public System.Guid MessageGuid
        {
            get { return m_messageGuid; }
            set { m_messageGuid = value; }
        }
        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }
        public MsgNum Id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        public string AppName
        {
            get { return m_appName; }
            set { m_appName = value; }
        }
        public int AppVersionId
        {
            get { return m_appVersionId; }
            set { m_appVersionId = value; }
        }
        public string AppVersion
        {
            get { return m_appVersion; }
            set { m_appVersion = value; }
        }
        public int AppVersionMajor
        {
            get { return m_appVersionMajor; }
            set { m_appVersionMajor = value; }
        }
        public int AppVersionMinor
        {
            get { return m_appVersionMinor; }
            set { m_appVersionMinor = value; }
        }
        public int AppVersionBuild
        {
            get { return m_appVersionBuild; }
            set { m_appVersionBuild = value; }
        }
        public int InstancePid
        {
            get { return m_instancePid; }
            set { m_instancePid = value; }
        }
        public System.Guid InstanceGuid
        {
            get { return m_instanceGuid; }
            set { m_instanceGuid = value; }
        }
        public string Severity
        {
            get { return m_severity; }
            set { m_severity = value; }
        }
        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        public string Response
        {
            get { return m_response; }
            set { m_response = value; }
        }
        public DateTime MessageDateTime
        {
            get { return m_dateTime; }
            set { m_dateTime = value; }
        }
        public DateTime UTC
        {
            get { return m_utc; }
            set { m_utc = value; }
        }
        /// <summary>
        /// Run passes the work item itself as state, so stateInfo is expected to be this same type.
        /// Any other value cancels retry mode and fails without touching the database.
        /// </summary>
        override protected bool Execute(System.Object stateInfo)
        {
            TraceMessageWorkItem workItem = stateInfo as TraceMessageWorkItem;

            if (workItem == null)
            {
                CancelRetryMode();
                LogErrorMessage("NULL command arguments");
                return false;
            }

            m_connection = EntityFactory.CreateConnection(true);
            MessageLogEntity entity = EntityFactory.CreateEntity<MessageLogEntity>(m_connection);
            bool b = false;

            entity.GUID = workItem.MessageGuid;
            // Returning true for an existing GUID keeps a replayed or retried message from being
            // stored twice.
            int key = entity.LookupKey(true, true);

            // See if a message with the same GUID already exists in the db.
            // if it does - return ok.
            if (Utils.IsValidID(key))
            {
                return true;
            }

            MessageStringsEntity messageEntity = EntityFactory.CreateEntity<MessageStringsEntity>(m_connection);
            // Message text rows are keyed by SHA1Key.GenerateKey of the text, so equal texts map
            // to the same row.
            messageEntity.SecondaryKey = SHA1Key.GenerateKey(workItem.Text);
            messageEntity.FlagSelectedForSubKey(true);
            messageEntity.Text = workItem.Text;

            StringResourceCache srCache = StringResourceCache.Instance;
            ApplicationCache appCache = ApplicationCache.Instance;

            entity.GUID = workItem.MessageGuid;
            entity.Number = (int)workItem.Id;
            entity.EventDateTime = workItem.MessageDateTime.Ticks;
            entity.UTC = workItem.UTC.Ticks;
            entity.InstanceId = workItem.InstancePid;
            entity.InstanceGUID = workItem.InstanceGuid;
            // Severity, category and response texts become string resource ids, and the
            // application fields become an application id, through shared caches using this
            // connection.
            entity.SeverityStringID = srCache.FindId(EResourceCategories.Severity, workItem.Severity,
                m_connection);
            entity.CategoryStringID = srCache.FindId(EResourceCategories.Category, workItem.Type,
                m_connection);
            entity.ResponseStringID = srCache.FindId(EResourceCategories.Response, workItem.Response,
                m_connection);
            entity.ApplicationID = appCache.FindId(workItem.AppName, workItem.AppVersion,
                workItem.AppVersionId, workItem.AppVersionMajor, workItem.AppVersionMinor,
                workItem.AppVersionBuild, m_connection);
            entity.ServerID = ServerInfo.GetId(false, m_connection);

            // The text row is saved before the log row, inside one transaction, because the log
            // row needs the text's StringId.
            m_connection.BeginTransaction();
            messageEntity.SaveEntityUnique(2,
                out b);
            entity.MessageStringID = messageEntity.StringId;
            entity.Save();
            m_connection.CommitTransaction();

            return true;
        }

        public override string MessagePrefix 
        {
            get { return BtStringResources.BtStrings.IDS_A_MESSAGE_COULD_NOT_BE_LOGGED_DUE_TO_THE_FOLLOWING_ERROR + ": "; }
        }

        /// <summary>
        /// Estimates the item's memory size in bytes for the job queue's limit: twice the marshaled
        /// size of a Guid, two bytes per character of the six strings, plus 24. For a 16-byte Guid
        /// and 100 characters in total, that is 32 + 200 + 24 = 256.
        /// </summary>
        public override int DataSize
        {
            get 
            { 
                return 
                    ((2 * System.Runtime.InteropServices.Marshal.SizeOf(m_messageGuid))
                     + (2 * (m_text.Length + m_appName.Length + m_appVersion.Length + 
                             m_severity.Length + m_type.Length + m_response.Length))
                     + (24));
            }
        }

        /// <summary>
        /// m_opException holds the failure from execution; a null value means there is nothing to
        /// log.
        /// </summary>
        public override void LogException()
        {
            if (m_opException == null)
            {
                return;
            }
            // For a database schema issue, we only want to log the error once.
            DbSchemaVersionException dbSchemaVersionException = m_opException as DbSchemaVersionException;

            // Schema version errors are traced only while DbSchemaVersion reports none logged, and
            // the shared count is then raised. Every other exception goes to the event log with
            // its composite message.
            if (dbSchemaVersionException != null)
            {
                if (!DbSchemaVersion.ErrorsLogged)
                {
                    DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_DB_SCHEMA_VERSION_ERROR, DataServiceTrace.CategoryBtSystemService,
                                                    dbSchemaVersionException);
                    DbSchemaVersion.IncrLogCount();
                }
            }
            else
            {
                DataServiceTrace.TraceDataEventLog(MsgNum.IDS_GEN_FATAL, 
                    System.Diagnostics.EventLogEntryType.Error, DataServiceTrace.ExceptionCompositeMessage(m_opException));
            }
        }
    }

    #endregion
    #region MessageXmlWorkItem
    /// <summary>
    /// Work item for a message sent as XML; the XML is only stored when queued and is parsed when
    /// the item executes.
    /// </summary>
    [Serializable]
    class MessageXmlWorkItem : BaseUserWorkItem 
    {
        private string m_xml;
        private DateTime m_dateTime;
        private DateTime m_utc;

        public MessageXmlWorkItem() { }

        public string Xml
        {
            get { return m_xml; }
            set { m_xml = value; }
        }

        public DateTime MessageDateTime
        {
            get { return m_dateTime; }
            set { m_dateTime = value; }
        }
        public DateTime UTC
        {
            get { return m_utc; }
            set { m_utc = value; }
        }

        override protected bool Execute(System.Object stateInfo)
        {
            MessageXmlWorkItem workItem = stateInfo as MessageXmlWorkItem;

            if (workItem == null)
            {
                CancelRetryMode();
                LogErrorMessage("NULL command arguments");
                return false;
            }

            // Parsing happens here, so malformed XML fails during execution rather than when the
            // message is queued.
            XmlMessage msg = XmlMessage.Deserialize(workItem.Xml);
            m_connection = EntityFactory.CreateConnection(true);
            MessageLogEntity entity = EntityFactory.CreateEntity<MessageLogEntity>(m_connection);

            entity.GUID = msg.Guid;
            int key = entity.LookupKey(true, true);

            // See if a message with the same GUID already exists in the db.
            // if it does - return ok.
            if (Utils.IsValidID(key))
            {
                return true;
            }

            MessageStringsEntity messageEntity = EntityFactory.CreateEntity<MessageStringsEntity>(m_connection);
            StringResourceCache srCache = StringResourceCache.Instance;
            MessageStringCache msgCache = MessageStringCache.Instance;
            ApplicationCache appCache = ApplicationCache.Instance;

            entity.GUID = msg.Guid;
            entity.Number = msg.Id;
            entity.EventDateTime = workItem.MessageDateTime.Ticks;
            entity.UTC = workItem.UTC.Ticks;
            entity.InstanceId = msg.AppInstancePid;
            entity.InstanceGUID = msg.AppInstanceGuid;


            // Unlike TraceMessageWorkItem, the id lookups run inside the transaction, and the
            // message text id comes from MessageStringCache rather than a direct unique save.
            m_connection.BeginTransaction();
            entity.SeverityStringID = srCache.FindId(EResourceCategories.Severity, msg.Severity,
                m_connection);
            entity.CategoryStringID = srCache.FindId(EResourceCategories.Category, msg.Category,
                m_connection);
            entity.ResponseStringID = srCache.FindId(EResourceCategories.Response, msg.Response,
                m_connection);
            // A missing application name is replaced with the unknown-name resource before the
            // application lookup.
            if (string.IsNullOrEmpty(msg.AppName))
            {
                msg.AppName = BtStringResources.BtStrings.IDS_UNKNOWN;
            }
            entity.ApplicationID = appCache.FindId(msg.AppName, msg.AppVersion,
                msg.AppVersionId, msg.AppVersionMajor, msg.AppVersionMinor,
                msg.AppVersionBuild, m_connection);
            entity.ServerID = ServerInfo.GetId(true, m_connection);

            entity.MessageStringID = msgCache.FindId(msg.Text, messageEntity);
            entity.Save();
            m_connection.CommitTransaction();

            return true;
        }

        public override string MessagePrefix
        {
            get { return BtStringResources.BtStrings.IDS_CANNOT_LOG_XML_MESSAGE + ": "; }
        }

        /// <summary>
        /// Two bytes per XML character: 500 characters count as 1000 bytes toward the queue limit.
        /// </summary>
        public override int DataSize
        {
            get { return (2 * m_xml.Length); }
        }
    }
    #endregion

    #region MessageLog
	/// <summary>
	/// The MessageLog class provides the message log API interface implementation to
	/// BarTender service applications.
	/// </summary>
	[Serializable]
    public class MessageLog : System.MarshalByRefObject, IMessageLog
	{
        /// <summary>
        /// Every logged message is handed to this manager, which queues it for writing to the
        /// database.
        /// </summary>
        private JobThreadManager m_jobThreadManager;

        public MessageLog(JobThreadManager jobThreadManager)
        {
            m_jobThreadManager = jobThreadManager;
        }

        /// <summary>
        /// Sets the remoting lease to 30 seconds, renewed to 30 seconds on each call, so an idle
        /// instance can be released soon after clients stop calling.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            lease.InitialLeaseTime = TimeSpan.FromSeconds(30);
            lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
            return lease;
        }

        public void LogTraceMessage(System.Guid messageGuid,
                                     String text,
                                     MsgNum id,
                                     String severity,
                                     String type,
                                     String reply,
                                     String appName,
                                     String appVersion,
                                     Int32 appVersionId,
                                     Int32 appVersionMajor,
                                     Int32 appVersionMinor,
                                     Int32 appVersionBuild,
                                     Int32 appInstancePid,
                                     System.Guid appInstanceGuid)
        {
            try
            {
                    TraceMessageWorkItem w = new TraceMessageWorkItem();
                    // Times are stamped when the call arrives, so the stored event time is the
                    // arrival time even when the item is written much later or replayed from disk.
                    w.MessageDateTime = System.DateTime.Now;
                    w.UTC = System.DateTime.UtcNow;
                    w.MessageGuid = messageGuid;
                    w.AppName = appName;
                    w.AppVersion = appVersion;
                    w.AppVersionId = appVersionId;
                    w.AppVersionMajor = appVersionMajor;
                    w.AppVersionMinor = appVersionMinor;
                    w.AppVersionBuild = appVersionBuild;
                    w.InstancePid = appInstancePid;
                    w.InstanceGuid = appInstanceGuid;
                    w.Text = text;
                    w.Id = id;
                    w.Severity = severity;
                    w.Type = type;
                    w.Response = reply;
                    m_jobThreadManager.QueueUserWorkItem(w);
            }
            catch (System.Exception e)
            {
                // Failures to queue are traced with the no-database variant.
                DataServiceTrace.TraceErrorNoDb(MsgNum.IDS_CANNOT_LOG_CLIENT_MESSAGE,
                    BtStringResources.BtStrings.IDS_A_MESSAGE_COULD_NOT_BE_LOGGED_DUE_TO_THE_FOLLOWING_ERROR, e);
            }
        }

        public void LogMessageXml(String xml, object data)
        {
            try
            {
                // When the system database is not set up, the XML message is not queued at all.
                if (ServiceProperties.Instance.DataServiceOptions.Settings.SystemDbIsSetup)
                {
                    MessageXmlWorkItem w = new MessageXmlWorkItem();
                    w.Xml = xml;
                    w.MessageDateTime = System.DateTime.Now;
                    w.UTC = System.DateTime.UtcNow;
                    m_jobThreadManager.QueueUserWorkItem(w);
                }
            }
            catch (System.Exception e)
            {
                DataServiceTrace.TraceError(MsgNum.IDS_CANNOT_LOG_XML_MESSAGE,
                    DataServiceTrace.CategoryBtSystemService,
                    BtStringResources.BtStrings.IDS_A_MESSAGE_COULD_NOT_BE_LOGGED_DUE_TO_THE_FOLLOWING_ERROR + ": ",
                    e);
            }
        }
    }
    #endregion
}
