using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Seagull.BtSystem.Support;

namespace Seagull.BtSystem
{
    /// <summary>
    /// The System Database service's message log (server side: Seagull.BtSystem.Server.MessageLog).
    /// </summary>
    public interface IMessageLog
    {
        void LogTraceMessage(Guid messageGuid, string text, MsgNum id, string severity, string type, string reply,
                             string appName, string appVersion, int appVersionId, int appVersionMajor,
                             int appVersionMinor, int appVersionBuild, int appInstancePid, Guid appInstanceGuid);

        void LogMessageXml(string xml, object data);
    }

    public enum SetPropertiesResult
    {
        Success,
        Failed
    }

    public enum PropertiesActions
    {
        Replace,
        Merge
    }

    /// <summary>
    /// The service's properties (server side: Seagull.BtSystem.Server.ServerProperties).
    /// </summary>
    public interface IServerProperties
    {
        string GetServiceProperties(bool connectToDb, int connectionTimeout, object data);
        SetPropertiesResult SetServiceProperties(string xmlNew, string xmlOld, PropertiesActions action, int connectionTimeout, object data);
        DataTable GetDatabaseSchema(object data);
    }

    /// <summary>
    /// The service's database maintenance (server side: Seagull.BtSystem.Server.DbMaintenanceService).
    /// The calls that start a plan answer its ID, or int.MaxValue while maintenance is busy.
    /// </summary>
    public interface IDbMaintenance
    {
        int Backup(string connectionString, string backupFile, bool differential);
        int Restore(string backupFile);
        int Purge();
        int RunImmediately();
        DbMaintenanceInfo GetQueuedPlanInfo(int planId);
        DbMaintenanceInfo GetScheduledPlanInfo(int planId, int timeout);
        bool IsMaintenanceRunning(out string hostName);
        bool IsMaintenanceEnabled();
        bool EnableMaintenance(bool onOff);
        bool BecomePrimary(bool force);
        void RefreshPlans(bool readTask);
        DateTime GetServerTime();
    }

    /// <summary>
    /// A message of the product's message list, as print responses carry it.
    /// </summary>
    [Serializable]
    public class PmtMessage
    {
        public string Application { get; set; }
        public int Id { get; set; }
        public string Server { get; set; }
        public string Severity { get; set; }
        public string Text { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// An error of the service that carries its message number to the caller.
    /// </summary>
    [Serializable]
    public class ServiceException : Exception
    {
        private readonly MsgNum m_id;

        public ServiceException(string message, MsgNum id)
            : base(message)
        {
            m_id = id;
        }

        protected ServiceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            m_id = (MsgNum)info.GetInt32("Id");
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Id", (int)m_id);
        }

        public MsgNum Id { get { return m_id; } }

        public PmtMessage PmtMessage
        {
            get { return Utils.CreateError(Message, m_id); }
        }
    }

    /// <summary>
    /// A message an application sends to the log as XML (IMessageLog.LogMessageXml).
    /// </summary>
    [Serializable]
    [XmlRoot("Message")]
    public class XmlMessage
    {
        public Guid Guid { get; set; }
        public int Id { get; set; }
        public string Text { get; set; }
        public string Severity { get; set; }
        public string Type { get; set; }
        public string Response { get; set; }
        public float Version { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public int AppVersionId { get; set; }
        public int AppVersionMajor { get; set; }
        public int AppVersionMinor { get; set; }
        public int AppVersionBuild { get; set; }
        public int AppInstancePid { get; set; }
        public Guid AppInstanceGuid { get; set; }

        /// <summary>The message's category: its Type.</summary>
        [XmlIgnore]
        public string Category
        {
            get { return Type; }
            set { Type = value; }
        }

        public static XmlMessage Deserialize(string xml)
        {
            return XmlHelper.Deserialize<XmlMessage>(xml);
        }

        public static string Serialize(XmlMessage message)
        {
            return XmlHelper.Serialize(message);
        }
    }

    internal static class XmlHelper
    {
        public static T Deserialize<T>(string xml)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(xml), settings))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static string Serialize<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
