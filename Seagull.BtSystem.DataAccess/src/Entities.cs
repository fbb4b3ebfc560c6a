using System;

namespace Seagull.BtSystem.DataAccess
{
    /// <summary>A row of the Applications table.</summary>
    public class ApplicationsEntity : DataEntity
    {
        public ApplicationsEntity() : base("Applications", "ApplicationID") { }

        public int ApplicationID { get { return ID; } set { ID = value; } }
        public string Name { get { return Get<string>("Name", default(string)); } set { Set("Name", value); } }
        public string Version { get { return Get<string>("Version", default(string)); } set { Set("Version", value); } }
        public int VersionId { get { return Get<int>("VersionId", default(int)); } set { Set("VersionId", value); } }
        public int VersionMajor { get { return Get<int>("VersionMajor", default(int)); } set { Set("VersionMajor", value); } }
        public int VersionMinor { get { return Get<int>("VersionMinor", default(int)); } set { Set("VersionMinor", value); } }
        public int VersionBuild { get { return Get<int>("VersionBuild", default(int)); } set { Set("VersionBuild", value); } }
    }

    /// <summary>A row of the BtFormats table.</summary>
    public class BtFormatsEntity : DataEntity
    {
        public BtFormatsEntity() : base("BtFormats", "FormatID") { }

        public int FormatID { get { return ID; } set { ID = value; } }
        public Guid FormatGUID { get { return Get<Guid>("FormatGUID", default(Guid)); } set { Set("FormatGUID", value); } }
        public int ChecksumAll { get { return Get<int>("ChecksumAll", default(int)); } set { Set("ChecksumAll", value); } }
        public int ChecksumPageSetup { get { return Get<int>("ChecksumPageSetup", default(int)); } set { Set("ChecksumPageSetup", value); } }
        public int ChecksumPCMActions { get { return Get<int>("ChecksumPCMActions", default(int)); } set { Set("ChecksumPCMActions", value); } }
        public int ChecksumPCMScript { get { return Get<int>("ChecksumPCMScript", default(int)); } set { Set("ChecksumPCMScript", value); } }
        public int ChecksumPrintMethod { get { return Get<int>("ChecksumPrintMethod", default(int)); } set { Set("ChecksumPrintMethod", value); } }
        public int ChecksumRegionalSettings { get { return Get<int>("ChecksumRegionalSettings", default(int)); } set { Set("ChecksumRegionalSettings", value); } }
        public string BTVersion { get { return Get<string>("BTVersion", default(string)); } set { Set("BTVersion", value); } }
        public int FileNameID { get { return Get<int>("FileNameID", int.MinValue); } set { Set("FileNameID", value); } }
        public int BaseFileNameID { get { return Get<int>("BaseFileNameID", int.MinValue); } set { Set("BaseFileNameID", value); } }
        public int Flags { get { return Get<int>("Flags", default(int)); } set { Set("Flags", value); } }
        public DateTime ModifiedDateTime { get { return Get<DateTime>("ModifiedDateTime", default(DateTime)); } set { Set("ModifiedDateTime", value); } }
        public int Revision { get { return Get<int>("Revision", default(int)); } set { Set("Revision", value); } }
    }

    /// <summary>A row of the BtFormatBlobs table.</summary>
    public class BtFormatBlobsEntity : DataEntity
    {
        public BtFormatBlobsEntity() : base("BtFormatBlobs", "BlobID") { }

        public int BlobID { get { return ID; } set { ID = value; } }
        public Guid FormatGUID { get { return Get<Guid>("FormatGUID", default(Guid)); } set { Set("FormatGUID", value); } }
        public int ChecksumAll { get { return Get<int>("ChecksumAll", default(int)); } set { Set("ChecksumAll", value); } }
        public byte[] Blob { get { return Get<byte[]>("Blob", default(byte[])); } set { Set("Blob", value); } }
    }

    /// <summary>A row of the BtFormatFileNames table.</summary>
    public class BtFormatFileNamesEntity : DataEntity
    {
        public BtFormatFileNamesEntity() : base("BtFormatFileNames", "FileNameID") { }

        public int FileNameID { get { return ID; } set { ID = value; } }
        public string Name { get { return Get<string>("Name", default(string)); } set { Set("Name", value); } }
    }

    /// <summary>A row of the BtObjectChecksums table.</summary>
    public class BtObjectChecksumsEntity : DataEntity
    {
        public BtObjectChecksumsEntity() : base("BtObjectChecksums", "ObjectChecksumID") { }

        public int ObjectChecksumID { get { return ID; } set { ID = value; } }
        public int FormatID { get { return Get<int>("FormatID", int.MinValue); } set { Set("FormatID", value); } }
        public int ObjectNameID { get { return Get<int>("ObjectNameID", int.MinValue); } set { Set("ObjectNameID", value); } }
        public int ObjectTypeStringID { get { return Get<int>("ObjectTypeStringID", int.MinValue); } set { Set("ObjectTypeStringID", value); } }
        public int Value { get { return Get<int>("Value", default(int)); } set { Set("Value", value); } }
    }

    /// <summary>A row of the BtObjectNames table.</summary>
    public class BtObjectNamesEntity : DataEntity
    {
        public BtObjectNamesEntity() : base("BtObjectNames", "ObjectNameID") { }

        public int ObjectNameID { get { return ID; } set { ID = value; } }
        public string Name { get { return Get<string>("Name", default(string)); } set { Set("Name", value); } }
    }

    /// <summary>A row of the BtPrintJobNames table.</summary>
    public class BtPrintJobNamesEntity : DataEntity
    {
        public BtPrintJobNamesEntity() : base("BtPrintJobNames", "PrintJobNameID") { }

        public int PrintJobNameID { get { return ID; } set { ID = value; } }
        public string Name { get { return Get<string>("Name", default(string)); } set { Set("Name", value); } }
    }

    /// <summary>A row of the DsMaintenancePlans table.</summary>
    public class DsMaintenancePlansEntity : DataEntity
    {
        public DsMaintenancePlansEntity() : base("DsMaintenancePlans", "PlanID") { }

        public int PlanID { get { return ID; } set { ID = value; } }
        public string Categories { get { return Get<string>("Categories", default(string)); } set { Set("Categories", value); } }
        public string DeviceName { get { return Get<string>("DeviceName", default(string)); } set { Set("DeviceName", value); } }
        public bool DoBackup { get { return Get<bool>("DoBackup", default(bool)); } set { Set("DoBackup", value); } }
        public bool DoPurge { get { return Get<bool>("DoPurge", default(bool)); } set { Set("DoPurge", value); } }
        public int OlderThan { get { return Get<int>("OlderThan", default(int)); } set { Set("OlderThan", value); } }
        public int OlderThanUnits { get { return Get<int>("OlderThanUnits", default(int)); } set { Set("OlderThanUnits", value); } }
        public bool SerializeFiles { get { return Get<bool>("SerializeFiles", default(bool)); } set { Set("SerializeFiles", value); } }
    }

    /// <summary>A row of the DsScheduledTasks table.</summary>
    public class DsScheduledTasksEntity : DataEntity
    {
        public DsScheduledTasksEntity() : base("DsScheduledTasks", "TaskID") { }

        public int TaskID { get { return ID; } set { ID = value; } }
        public string Name { get { return Get<string>("Name", default(string)); } set { Set("Name", value); } }
        public int PlanID { get { return Get<int>("PlanID", int.MinValue); } set { Set("PlanID", value); } }
        public int Recurrence { get { return Get<int>("Recurrence", default(int)); } set { Set("Recurrence", value); } }
        public int ScheduledDayOfWeek { get { return Get<int>("ScheduledDayOfWeek", default(int)); } set { Set("ScheduledDayOfWeek", value); } }
        public DateTime ScheduledTimeOfDay { get { return Get<DateTime>("ScheduledTimeOfDay", default(DateTime)); } set { Set("ScheduledTimeOfDay", value); } }
        public DateTime NextScheduledTime { get { return Get<DateTime>("NextScheduledTime", default(DateTime)); } set { Set("NextScheduledTime", value); } }
        public DateTime LastAttemptedTime { get { return Get<DateTime>("LastAttemptedTime", default(DateTime)); } set { Set("LastAttemptedTime", value); } }
        public DateTime LastSuccessfulTime { get { return Get<DateTime>("LastSuccessfulTime", default(DateTime)); } set { Set("LastSuccessfulTime", value); } }
        public bool LastAttemptPassed { get { return Get<bool>("LastAttemptPassed", default(bool)); } set { Set("LastAttemptPassed", value); } }
        public object ErrorMessage { get { return Get<object>("ErrorMessage", null); } set { Set("ErrorMessage", value); } }
    }

    /// <summary>A row of the MessageLog table.</summary>
    public class MessageLogEntity : DataEntity
    {
        public MessageLogEntity() : base("MessageLog", "MessageID") { }

        public int MessageID { get { return ID; } set { ID = value; } }
        public Guid GUID { get { return Get<Guid>("GUID", default(Guid)); } set { Set("GUID", value); } }
        public int Number { get { return Get<int>("Number", default(int)); } set { Set("Number", value); } }
        public long EventDateTime { get { return Get<long>("EventDateTime", default(long)); } set { Set("EventDateTime", value); } }
        public long UTC { get { return Get<long>("UTC", default(long)); } set { Set("UTC", value); } }
        public int InstanceId { get { return Get<int>("InstanceId", int.MinValue); } set { Set("InstanceId", value); } }
        public Guid InstanceGUID { get { return Get<Guid>("InstanceGUID", default(Guid)); } set { Set("InstanceGUID", value); } }
        public int SeverityStringID { get { return Get<int>("SeverityStringID", int.MinValue); } set { Set("SeverityStringID", value); } }
        public int CategoryStringID { get { return Get<int>("CategoryStringID", int.MinValue); } set { Set("CategoryStringID", value); } }
        public int ResponseStringID { get { return Get<int>("ResponseStringID", int.MinValue); } set { Set("ResponseStringID", value); } }
        public int ApplicationID { get { return Get<int>("ApplicationID", int.MinValue); } set { Set("ApplicationID", value); } }
        public int ServerID { get { return Get<int>("ServerID", int.MinValue); } set { Set("ServerID", value); } }
        public int MessageStringID { get { return Get<int>("MessageStringID", int.MinValue); } set { Set("MessageStringID", value); } }
    }

    /// <summary>A row of the MessageStrings table.</summary>
    public class MessageStringsEntity : DataEntity
    {
        public MessageStringsEntity() : base("MessageStrings", "StringId") { }

        public int StringId { get { return ID; } set { ID = value; } }
        public string Text { get { return Get<string>("Text", default(string)); } set { Set("Text", value); } }
    }

    /// <summary>A row of the Printers table.</summary>
    public class PrintersEntity : DataEntity
    {
        public PrintersEntity() : base("Printers", "PrinterID") { }

        public int PrinterID { get { return ID; } set { ID = value; } }
        public string Name { get { return Get<string>("Name", default(string)); } set { Set("Name", value); } }
        public string Model { get { return Get<string>("Model", default(string)); } set { Set("Model", value); } }
        public string Host { get { return Get<string>("Host", default(string)); } set { Set("Host", value); } }
        public string Port { get { return Get<string>("Port", default(string)); } set { Set("Port", value); } }
        public string Comment { get { return Get<string>("Comment", default(string)); } set { Set("Comment", value); } }
        public int ComputerId { get { return Get<int>("ComputerId", int.MinValue); } set { Set("ComputerId", value); } }
    }

    /// <summary>A row of the SystemData table.</summary>
    public class SystemDataEntity : DataEntity
    {
        public SystemDataEntity() : base("SystemData", "DataID") { }

        public int DataID { get { return ID; } set { ID = value; } }
        public string Name { get { return Get<string>("Name", default(string)); } set { Set("Name", value); } }
        public byte[] Value { get { return Get<byte[]>("Value", default(byte[])); } set { Set("Value", value); } }
        public long ModifiedTime { get { return Get<long>("ModifiedTime", default(long)); } set { Set("ModifiedTime", value); } }
    }

    /// <summary>A row of the Test table.</summary>
    public class TestEntity : DataEntity
    {
        public TestEntity() : base("Test", "Id") { }

        public int Id { get { return ID; } set { ID = value; } }
        public short Value { get { return Get<short>("Value", default(short)); } set { Set("Value", value); } }
    }
    /// <summary>A row of the StringResources table: a text of a resource category.</summary>
    public class StringResourcesEntity : DataEntity
    {
        public StringResourcesEntity() : base("StringResources", "StringID") { }

        public int StringID { get { return ID; } set { ID = value; } }
        public int Category { get { return Get<int>("Category", default(int)); } set { Set("Category", value); } }
        public string Text { get { return Get<string>("Text", default(string)); } set { Set("Text", value); } }
    }

    /// <summary>A row of the Servers table: a host the service ran on.</summary>
    public class ServersEntity : DataEntity
    {
        public ServersEntity() : base("Servers", "ServerID") { }

        public int ServerID { get { return ID; } set { ID = value; } }
        public string Name { get { return Get<string>("Name", default(string)); } set { Set("Name", value); } }
    }
}
