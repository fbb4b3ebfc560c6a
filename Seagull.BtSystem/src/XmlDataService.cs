using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Seagull.BtSystem
{
    /// <summary>
    /// The System Database service's configuration (Config.xml): the database connection, its
    /// message levels and disk cache, the service settings and the maintenance tasks. Update
    /// takes over what another copy sets; Diff clears what a copy shares with an older one, so
    /// that only changes are applied.
    /// </summary>
    [Serializable]
    [XmlRoot("DataService")]
    public class XmlDataService : ICloneable
    {
        public DataServiceDatabase Database { get; set; }
        public DataServiceSettings Settings { get; set; }
        public DataServiceMaintenance Maintenance { get; set; }

        public static string Serialize(XmlDataService value)
        {
            return XmlHelper.Serialize(value);
        }

        public static XmlDataService Deserialize(string xml)
        {
            return XmlHelper.Deserialize<XmlDataService>(xml);
        }

        public object Clone()
        {
            return Deserialize(Serialize(this));
        }

        public void Update(XmlDataService other)
        {
            if (other.Database != null)
            {
                if (Database == null)
                    Database = new DataServiceDatabase();
                if (other.Database.ConnectionString != null)
                    Database.ConnectionString = other.Database.ConnectionString;
                if (other.Database.Messages != null)
                    Database.Messages = other.Database.Messages;
                if (other.Database.Cache != null)
                    Database.Cache = other.Database.Cache;
                if (other.Database.SaveRequestedPreviewsSpecified)
                {
                    Database.SaveRequestedPreviews = other.Database.SaveRequestedPreviews;
                    Database.SaveRequestedPreviewsSpecified = true;
                }
            }
            if (other.Settings != null)
            {
                if (Settings == null)
                    Settings = new DataServiceSettings();
                var s = other.Settings;
                if (s.ServerPortSpecified) { Settings.ServerPort = s.ServerPort; Settings.ServerPortSpecified = true; }
                if (s.ClientPortSpecified) { Settings.ClientPort = s.ClientPort; Settings.ClientPortSpecified = true; }
                if (s.UseImpersonatedAccountForReprintSpecified) { Settings.UseImpersonatedAccountForReprint = s.UseImpersonatedAccountForReprint; Settings.UseImpersonatedAccountForReprintSpecified = true; }
                if (s.UseImpersonatedAccountForPreviewSpecified) { Settings.UseImpersonatedAccountForPreview = s.UseImpersonatedAccountForPreview; Settings.UseImpersonatedAccountForPreviewSpecified = true; }
                if (s.SystemDbIsSetupSpecified) { Settings.SystemDbIsSetup = s.SystemDbIsSetup; Settings.SystemDbIsSetupSpecified = true; }
                if (s.IgnoreStatusPrinters != null)
                    Settings.IgnoreStatusPrinters = s.IgnoreStatusPrinters;
            }
            if (other.Maintenance != null)
                Maintenance = other.Maintenance;
        }

        /// <summary>Leaves set only what differs from the old copy.</summary>
        public void Diff(XmlDataService old)
        {
            if (Database != null && old.Database != null)
            {
                if (Database.ConnectionString != null && old.Database.ConnectionString != null && Database.ConnectionString.Value == old.Database.ConnectionString.Value)
                    Database.ConnectionString = null;
                if (Database.Messages != null && old.Database.Messages != null && XmlHelper.Serialize(Database.Messages) == XmlHelper.Serialize(old.Database.Messages))
                    Database.Messages = null;
                if (Database.Cache != null && old.Database.Cache != null && XmlHelper.Serialize(Database.Cache) == XmlHelper.Serialize(old.Database.Cache))
                    Database.Cache = null;
                if (Database.SaveRequestedPreviews == old.Database.SaveRequestedPreviews)
                    Database.SaveRequestedPreviewsSpecified = false;
            }
            if (Settings != null && old.Settings != null)
            {
                var o = old.Settings;
                if (Settings.ServerPort == o.ServerPort) Settings.ServerPortSpecified = false;
                if (Settings.ClientPort == o.ClientPort) Settings.ClientPortSpecified = false;
                if (Settings.UseImpersonatedAccountForReprint == o.UseImpersonatedAccountForReprint) Settings.UseImpersonatedAccountForReprintSpecified = false;
                if (Settings.UseImpersonatedAccountForPreview == o.UseImpersonatedAccountForPreview) Settings.UseImpersonatedAccountForPreviewSpecified = false;
                if (Settings.SystemDbIsSetup == o.SystemDbIsSetup) Settings.SystemDbIsSetupSpecified = false;
            }
            if (Maintenance != null && old.Maintenance != null && XmlHelper.Serialize(Maintenance) == XmlHelper.Serialize(old.Maintenance))
                Maintenance = null;
        }
    }

    [Serializable]
    public class DataServiceDatabase
    {
        public DataServiceDatabaseConnectionString ConnectionString { get; set; }
        public MessagesType Messages { get; set; }
        public DataServiceDatabaseCache Cache { get; set; }
        public string Version { get; set; }
        public bool SaveRequestedPreviews { get; set; }
        [XmlIgnore]
        public bool SaveRequestedPreviewsSpecified { get; set; }
    }

    [Serializable]
    public class DataServiceDatabaseConnectionString
    {
        [XmlText]
        public string Value { get; set; }
        [XmlElement(Namespace = "http://www.w3.org/2001/04/xmlenc#")]
        public DataServiceDatabaseConnectionStringEncryptedData EncryptedData { get; set; }
    }

    [Serializable]
    public class DataServiceDatabaseConnectionStringEncryptedData
    {
        [XmlAttribute]
        public string Type { get; set; }
        public DataServiceDatabaseConnectionStringEncryptedDataEncryptionMethod EncryptionMethod { get; set; }
        public DataServiceDatabaseConnectionStringEncryptedDataCipherData CipherData { get; set; }
    }

    [Serializable]
    public class DataServiceDatabaseConnectionStringEncryptedDataEncryptionMethod
    {
        [XmlAttribute]
        public string Algorithm { get; set; }
    }

    [Serializable]
    public class DataServiceDatabaseConnectionStringEncryptedDataCipherData
    {
        public string CipherValue { get; set; }
    }

    [Serializable]
    public class DataServiceDatabaseCache
    {
        public bool Enable { get; set; }
        public long StopIfFreeDiskSpaceLessThan { get; set; }
        [XmlIgnore]
        public bool StopIfFreeDiskSpaceLessThanSpecified { get; set; }
    }

    [Serializable]
    public class MessagesType
    {
        public MessageType DbMessage { get; set; }
        public MessageType EventLogMessage { get; set; }
    }

    [Serializable]
    public class MessageType
    {
        [XmlAttribute]
        public TraceLevel Level { get; set; }
        [XmlIgnore]
        public bool LevelSpecified { get; set; }
    }

    [Serializable]
    public class DataServiceSettings
    {
        public int ServerPort { get; set; }
        [XmlIgnore]
        public bool ServerPortSpecified { get; set; }
        public int ClientPort { get; set; }
        [XmlIgnore]
        public bool ClientPortSpecified { get; set; }
        public bool UseImpersonatedAccountForReprint { get; set; }
        [XmlIgnore]
        public bool UseImpersonatedAccountForReprintSpecified { get; set; }
        public bool UseImpersonatedAccountForPreview { get; set; }
        [XmlIgnore]
        public bool UseImpersonatedAccountForPreviewSpecified { get; set; }
        public bool SystemDbIsSetup { get; set; }
        [XmlIgnore]
        public bool SystemDbIsSetupSpecified { get; set; }
        public string ServiceName { get; set; }
        public string ServiceVersion { get; set; }
        public string ServiceAccount { get; set; }
        [XmlArrayItem("Printer")]
        public DataServiceSettingsPrinter[] IgnoreStatusPrinters { get; set; }
    }

    [Serializable]
    public class DataServiceSettingsPrinter
    {
        [XmlAttribute]
        public string ModelName { get; set; }
    }

    [Serializable]
    public class DataServiceMaintenance
    {
        public bool Enable { get; set; }
        [XmlArrayItem("Task")]
        public DataServiceMaintenanceTasksTask[] Tasks { get; set; }
    }

    public enum DataServiceMaintenanceTasksTaskActionType
    {
        Delete,
        MoveToArchive,
        MoveToArchiveContinueOnError
    }

    public enum DataServiceMaintenanceTasksTaskFrequencyType
    {
        Daily,
        Weekly
    }

    public enum PeriodUnitType
    {
        Days,
        Weeks,
        Months
    }

    [Serializable]
    public class DataServiceMaintenanceTasksTask
    {
        [XmlAttribute]
        public string Name { get; set; }
        public DataServiceMaintenanceTasksTaskActionType Type { get; set; }
        public int OlderThan { get; set; }
        public PeriodUnitType PeriodUnit { get; set; }
        public string ArchiveFile { get; set; }
        public bool ArchiveFileSerialized { get; set; }
        public DataServiceMaintenanceTasksTaskSchedule Schedule { get; set; }
        public MessagesType Messages { get; set; }
    }

    [Serializable]
    public class DataServiceMaintenanceTasksTaskSchedule
    {
        public DataServiceMaintenanceTasksTaskFrequencyType Frequency { get; set; }
        [XmlIgnore]
        public bool FrequencySpecified { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        [XmlIgnore]
        public bool DayOfWeekSpecified { get; set; }
        public DateTime Time { get; set; }
        [XmlIgnore]
        public bool TimeSpecified { get; set; }
    }
}
