/*
 * Declares the option sets that integration and action settings choose from, each one an enum
 * marked [Serializable] with every member tagged [XmlEnum]. Because XmlEnum is given no name,
 * XmlSerializer writes and reads each member by its own identifier, so renaming a member changes
 * the stored XML text. The explicit numbers are what the in-memory value and binary serialization
 * carry. Several enums also attach a UserString string to each member. Months, WeeksOfTheMonth and
 * DaysOfTheWeek are [Flags] bit masks combined with bitwise OR, and every other enum except
 * SocketProtocol numbers its members from 0 upward without gaps, so an unset field of one of them
 * reads as its first member.
 */
using System;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// The uppercase XML and mixed-case Text identifiers are written to XML exactly as spelled.
    /// </summary>
    [System.Serializable]
    public enum QueueMessageFormat
    {
        [System.Xml.Serialization.XmlEnum]
        XML = 0,
        [System.Xml.Serialization.XmlEnum]
        Text = 1
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// All is 0, so it is the value a new or unset field of this type holds.
    /// </summary>
    [System.Serializable]
    public enum SaveChangesPrintOption
    {
        [System.Xml.Serialization.XmlEnum]
        All = 0,
        [System.Xml.Serialization.XmlEnum]
        DataSourceValues = 1
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// This enum sits in the Integrations namespace rather than Actions. Immediately is 0 and is
    /// therefore the default.
    /// </summary>
    [System.Serializable]
    public enum ScheduleMethod
    {
        [System.Xml.Serialization.XmlEnum]
        Immediately = 0,
        [System.Xml.Serialization.XmlEnum]
        Daily = 1,
        [System.Xml.Serialization.XmlEnum]
        Monthly = 2,
        [System.Xml.Serialization.XmlEnum]
        MonthlyDayOfWeek = 3,
        [System.Xml.Serialization.XmlEnum]
        OneTime = 4,
        [System.Xml.Serialization.XmlEnum]
        Weekly = 5
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Without [Flags] these three members are alternatives, not bits. For example, IfSerialized |
    /// IfModified gives 3, which names no member.
    /// </summary>
    [System.Serializable]
    public enum SaveWhenPrintOption
    {
        [System.Xml.Serialization.XmlEnum]
        Always = 0,
        [System.Xml.Serialization.XmlEnum]
        IfSerialized = 1,
        [System.Xml.Serialization.XmlEnum]
        IfModified = 2
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// The numbers do not start at 0. Tcp = 6 and Udp = 17 are the IP protocol numbers, the same
    /// values System.Net.Sockets.ProtocolType uses for Tcp and Udp, so a cast between the two types
    /// keeps the protocol. An unset field of this type holds 0, which names no member here.
    /// </summary>
    [System.Serializable]
    public enum SocketProtocol
    {
        [System.Xml.Serialization.XmlEnum]
        Tcp = 6,
        [System.Xml.Serialization.XmlEnum]
        Udp = 17
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Embedded is 0, so an unset field reads as Embedded.
    /// </summary>
    [System.Serializable]
    public enum SourceType
    {
        [System.Xml.Serialization.XmlEnum]
        Embedded = 0,
        [System.Xml.Serialization.XmlEnum]
        Linked = 1
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// There are eight transform kinds numbered 0 to 7. XML stores the names, but binary data
    /// stores the numbers, so new members belong at the end to keep existing numbers stable.
    /// </summary>
    [System.Serializable]
    public enum StringTransformType
    {
        [System.Xml.Serialization.XmlEnum]
        Replace = 0,
        [System.Xml.Serialization.XmlEnum]
        InsertBefore = 1,
        [System.Xml.Serialization.XmlEnum]
        InsertAfter = 2,
        [System.Xml.Serialization.XmlEnum]
        Delete = 3,
        [System.Xml.Serialization.XmlEnum]
        DeleteEverythingBefore = 4,
        [System.Xml.Serialization.XmlEnum]
        DeleteEverythingAfter = 5,
        [System.Xml.Serialization.XmlEnum]
        Prepend = 6,
        [System.Xml.Serialization.XmlEnum]
        Append = 7
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Literal is 0, the value an unset field holds. Compare FilterType below, which numbers
    /// RegularExpression differently.
    /// </summary>
    [System.Serializable]
    public enum StringTransformSearchSyntax
    {
        [System.Xml.Serialization.XmlEnum]
        Literal = 0,
        [System.Xml.Serialization.XmlEnum]
        Wildcards = 1,
        [System.Xml.Serialization.XmlEnum]
        RegularExpression = 2
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Each member is named with the uppercase HTTP method token, and that identifier is the text
    /// stored in XML. The numbers 0 to 4 are local to this enum and carry no HTTP meaning.
    /// </summary>
    [System.Serializable]
    public enum WebRequestMethod
    {
        [System.Xml.Serialization.XmlEnum]
        GET = 0,
        [System.Xml.Serialization.XmlEnum]
        HEAD = 1,
        [System.Xml.Serialization.XmlEnum]
        POST = 2,
        [System.Xml.Serialization.XmlEnum]
        PUT = 3,
        [System.Xml.Serialization.XmlEnum]
        DELETE = 4
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// Anonymous is 0, so an unset field reads as Anonymous.
    /// </summary>
    [System.Serializable]
    public enum WebRequestAuthenticationType
    {
        [System.Xml.Serialization.XmlEnum]
        Anonymous = 0,
        [System.Xml.Serialization.XmlEnum]
        Basic = 1,
        [System.Xml.Serialization.XmlEnum]
        Windows = 2
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Custom is 0. The five other members are fixed conversions named by their identifiers, and
    /// those underscored identifiers are the exact XML text.
    /// </summary>
    [System.Serializable]
    public enum XslTransformType
    {
        [System.Xml.Serialization.XmlEnum]
        Custom = 0,
        [System.Xml.Serialization.XmlEnum]
        BTXML_To_IBMWebSphere = 1,
        [System.Xml.Serialization.XmlEnum]
        IBMWebSphere_To_BTXML = 2,
        [System.Xml.Serialization.XmlEnum]
        IBMWebSphere_To_BTXMLWithPrintStatus = 3,
        [System.Xml.Serialization.XmlEnum]
        OracleWMS_To_BTXML = 4,
        [System.Xml.Serialization.XmlEnum]
        SAP_To_BTXML = 5
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// The numbers run 0 to 6 in the order the members are listed, and an unset field reads as
    /// Created.
    /// </summary>
    [System.Serializable]
    public enum PrintActionResult
    {
        [System.Xml.Serialization.XmlEnum]
        Created = 0,
        [System.Xml.Serialization.XmlEnum]
        Submitted = 1,
        [System.Xml.Serialization.XmlEnum]
        Printing = 2,
        [System.Xml.Serialization.XmlEnum]
        Success = 3,
        [System.Xml.Serialization.XmlEnum]
        Failure = 4,
        [System.Xml.Serialization.XmlEnum]
        Timeout = 5,
        [System.Xml.Serialization.XmlEnum]
        Canceled = 6
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Normal = 0, Low = 1, High = 2 follows the numbering of System.Net.Mail.MailPriority rather
    /// than a low-to-high scale. Comparing the numbers therefore does not rank priority: Low (1) is
    /// less than High (2) but greater than Normal (0).
    /// </summary>
    [System.Serializable]
    public enum MailPriority
    {
        [System.Xml.Serialization.XmlEnum]
        Normal = 0,
        [System.Xml.Serialization.XmlEnum]
        Low = 1,
        [System.Xml.Serialization.XmlEnum]
        High = 2
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Each member carries a UserString key alongside its XmlEnum tag. The key and the identifier
    /// are separate, so changing one leaves the other unchanged.
    /// </summary>
    [System.Serializable]
    public enum MediaHandlingAction
    {
        [Seagull.Framework.Extensions.UserString("btMHDriverSettings")]
        [System.Xml.Serialization.XmlEnum]
        DriverSettings = 0,
        [Seagull.Framework.Extensions.UserString("btMHPageBreak")]
        [System.Xml.Serialization.XmlEnum]
        PageBreak = 1,
        [Seagull.Framework.Extensions.UserString("btMHPause")]
        [System.Xml.Serialization.XmlEnum]
        Pause = 2,
        [Seagull.Framework.Extensions.UserString("btMHWaitForLabelTakenSensor")]
        [System.Xml.Serialization.XmlEnum]
        WaitForLabelTakenSensor = 3,
        [Seagull.Framework.Extensions.UserString("btMHCut")]
        [System.Xml.Serialization.XmlEnum]
        Cut = 4,
        [Seagull.Framework.Extensions.UserString("btMHCutAndPause")]
        [System.Xml.Serialization.XmlEnum]
        CutAndPause = 5,
        [Seagull.Framework.Extensions.UserString("btMHPartialCut")]
        [System.Xml.Serialization.XmlEnum]
        PartialCut = 6,
        [Seagull.Framework.Extensions.UserString("btMHPartialCutAndPause")]
        [System.Xml.Serialization.XmlEnum]
        PartialCutAndPause = 7
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Identifiers and keys differ here: NamedDataSource carries btMHNamedSubString and ObjectValue
    /// carries btMHNamedObject, so a search by one will not find the other.
    /// </summary>
    [System.Serializable]
    public enum MediaHandlingItemType
    {
        [Seagull.Framework.Extensions.UserString("btMHDatabaseField")]
        [System.Xml.Serialization.XmlEnum]
        DatabaseField = 0,
        [Seagull.Framework.Extensions.UserString("btMHNamedSubString")]
        [System.Xml.Serialization.XmlEnum]
        NamedDataSource = 1,
        [Seagull.Framework.Extensions.UserString("btMHNamedObject")]
        [System.Xml.Serialization.XmlEnum]
        ObjectValue = 2
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// AfterAllIdenticalCopies carries the key btMHAfterIdenticalCopies, which does not copy its
    /// identifier. The other keys do match their identifiers after the btMH prefix.
    /// </summary>
    [System.Serializable]
    public enum MediaHandlingOccurrence
    {
        [Seagull.Framework.Extensions.UserString("btMHAtEndOfPrintJob")]
        [System.Xml.Serialization.XmlEnum]
        AtEndOfPrintJob = 0,
        [Seagull.Framework.Extensions.UserString("btMHAfterEveryPage")]
        [System.Xml.Serialization.XmlEnum]
        AfterEveryPage = 1,
        [Seagull.Framework.Extensions.UserString("btMHAfterEveryRecord")]
        [System.Xml.Serialization.XmlEnum]
        AfterEveryRecord = 2,
        [Seagull.Framework.Extensions.UserString("btMHAfterIdenticalCopies")]
        [System.Xml.Serialization.XmlEnum]
        AfterAllIdenticalCopies = 3,
        [Seagull.Framework.Extensions.UserString("btMHAfterDataChange")]
        [System.Xml.Serialization.XmlEnum]
        AfterDataChange = 4,
        [Seagull.Framework.Extensions.UserString("btMHAfterNumberOfLabels")]
        [System.Xml.Serialization.XmlEnum]
        AfterNumberOfLabels = 5
    }
}
namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Each UserString key is the member identifier with a bt prefix, for example btODBC for ODBC.
    /// </summary>
    [System.Serializable]
    public enum RecordSetType
    {
        [Seagull.Framework.Extensions.UserString("btTextFile")]
        [System.Xml.Serialization.XmlEnum]
        TextFile = 0,
        [Seagull.Framework.Extensions.UserString("btODBC")]
        [System.Xml.Serialization.XmlEnum]
        ODBC = 1,
        [Seagull.Framework.Extensions.UserString("btSAPIDoc")]
        [System.Xml.Serialization.XmlEnum]
        SAPIDoc = 2,
        [Seagull.Framework.Extensions.UserString("btOLEDB")]
        [System.Xml.Serialization.XmlEnum]
        OLEDB = 3,
        [Seagull.Framework.Extensions.UserString("btVariableName")]
        [System.Xml.Serialization.XmlEnum]
        VariableName = 4
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// Immediate is 0, so it is the default detection method.
    /// </summary>
    [System.Serializable]
    public enum DetectionMethod
    {
        [System.Xml.Serialization.XmlEnum]
        Immediate = 0,
        [System.Xml.Serialization.XmlEnum]
        Polling = 1
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// The numbering does not match StringTransformSearchSyntax: RegularExpression is 1 here but 2
    /// there, so a cast between the two types maps it to the wrong member.
    /// </summary>
    [System.Serializable]
    public enum FilterType
    {
        [System.Xml.Serialization.XmlEnum]
        Wildcard = 0,
        [System.Xml.Serialization.XmlEnum]
        RegularExpression = 1
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// None = 0, so an unset field means no action on the file.
    /// </summary>
    [System.Serializable]
    public enum FileAction
    {
        [System.Xml.Serialization.XmlEnum]
        None = 0,
        [System.Xml.Serialization.XmlEnum]
        Rename = 1,
        [System.Xml.Serialization.XmlEnum]
        Delete = 2,
        [System.Xml.Serialization.XmlEnum]
        Move = 3
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// CreationTime is 0, so an unset sort field sorts by creation time.
    /// </summary>
    [System.Serializable]
    public enum SortOrderField
    {
        [System.Xml.Serialization.XmlEnum]
        CreationTime = 0,
        [System.Xml.Serialization.XmlEnum]
        LastModifiedTime = 1,
        [System.Xml.Serialization.XmlEnum]
        Name = 2,
        [System.Xml.Serialization.XmlEnum]
        Size = 3
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// Ascending is 0, the default direction.
    /// </summary>
    [System.Serializable]
    public enum SortOrderDirection
    {
        [System.Xml.Serialization.XmlEnum]
        Ascending = 0,
        [System.Xml.Serialization.XmlEnum]
        Descending = 1
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// Replace is 0, so it is the default operation.
    /// </summary>
    [System.Serializable]
    public enum FileOperation
    {
        [System.Xml.Serialization.XmlEnum]
        Replace = 0,
        [System.Xml.Serialization.XmlEnum]
        Serialize = 1,
        [System.Xml.Serialization.XmlEnum]
        Timestamp = 2
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// Body is 0, so an unset field selects the body.
    /// </summary>
    [System.Serializable]
    public enum MailContentSource
    {
        [System.Xml.Serialization.XmlEnum]
        Body = 0,
        [System.Xml.Serialization.XmlEnum]
        Attachments = 1
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// Delete is 0 and ForwardAndDelete is 1, two separate values rather than combinable flags.
    /// </summary>
    [System.Serializable]
    public enum EmailArrivalAction
    {
        [System.Xml.Serialization.XmlEnum]
        Delete = 0,
        [System.Xml.Serialization.XmlEnum]
        ForwardAndDelete = 1
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// Each member's UserString holds a MIME media type (application/json, text/xml,
    /// application/soap+xml, text/plain), kept apart from the XML name that XmlEnum writes.
    /// </summary>
    [System.Serializable]
    public enum ResponseFormat
    {
        [System.Xml.Serialization.XmlEnum]
        [Seagull.Framework.Extensions.UserString("application/json")]
        Json = 0,
        [System.Xml.Serialization.XmlEnum]
        [Seagull.Framework.Extensions.UserString("text/xml")]
        Xml = 1,
        [System.Xml.Serialization.XmlEnum]
        [Seagull.Framework.Extensions.UserString("application/soap+xml")]
        Soap = 2,
        [System.Xml.Serialization.XmlEnum]
        [Seagull.Framework.Extensions.UserString("text/plain")]
        PlainText = 3
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// There are six values numbered 0 to 5 in the order listed, from IntegrationStart to
    /// IntegrationStop.
    /// </summary>
    [System.Serializable]
    public enum DatabaseIntegrationUpdateWhen
    {
        [System.Xml.Serialization.XmlEnum]
        IntegrationStart = 0,
        [System.Xml.Serialization.XmlEnum]
        BeforeRunActions = 1,
        [System.Xml.Serialization.XmlEnum]
        BeforeRunEachAction = 2,
        [System.Xml.Serialization.XmlEnum]
        AfterRunEachAction = 3,
        [System.Xml.Serialization.XmlEnum]
        AfterRunActions = 4,
        [System.Xml.Serialization.XmlEnum]
        IntegrationStop = 5
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// Each month is one bit, from January = 1 up to December = 2048. AllMonths = 4095 = 2^12 - 1
    /// sets all twelve bits. For example, January | March = 5, and (value &amp; Months.June) != 0
    /// tests for June. XmlSerializer writes a combined value as member names separated by spaces.
    /// No member is 0, so default(Months) selects no month and has no name.
    /// </summary>
    [System.Serializable]
    [System.Flags]
    public enum Months
    {
        [System.Xml.Serialization.XmlEnum]
        January = 1,
        [System.Xml.Serialization.XmlEnum]
        February = 2,
        [System.Xml.Serialization.XmlEnum]
        March = 4,
        [System.Xml.Serialization.XmlEnum]
        April = 8,
        [System.Xml.Serialization.XmlEnum]
        May = 16,
        [System.Xml.Serialization.XmlEnum]
        June = 32,
        [System.Xml.Serialization.XmlEnum]
        July = 64,
        [System.Xml.Serialization.XmlEnum]
        August = 128,
        [System.Xml.Serialization.XmlEnum]
        September = 256,
        [System.Xml.Serialization.XmlEnum]
        October = 512,
        [System.Xml.Serialization.XmlEnum]
        November = 1024,
        [System.Xml.Serialization.XmlEnum]
        December = 2048,
        [System.Xml.Serialization.XmlEnum]
        AllMonths = 4095
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// First through Sixth are the bits 1 to 32, and All = 63 is exactly their sum. Last = 64 is a
    /// separate bit outside All, so First | Last = 65, All | Last = 127, and (value &amp; All)
    /// drops Last.
    /// </summary>
    [System.Serializable]
    [System.Flags]
    public enum WeeksOfTheMonth
    {
        [System.Xml.Serialization.XmlEnum]
        First = 1,
        [System.Xml.Serialization.XmlEnum]
        Second = 2,
        [System.Xml.Serialization.XmlEnum]
        Third = 4,
        [System.Xml.Serialization.XmlEnum]
        Fourth = 8,
        [System.Xml.Serialization.XmlEnum]
        Fifth = 16,
        [System.Xml.Serialization.XmlEnum]
        Sixth = 32,
        [System.Xml.Serialization.XmlEnum]
        All = 63,
        [System.Xml.Serialization.XmlEnum]
        Last = 64
    }
}
namespace BarTender.Services.Integrations.Integrations
{
    /// <summary>
    /// Sunday = 1 through Saturday = 64 use seven bits that sum to 127. All = 255 contains every
    /// one of them, so (value &amp; All) == value holds for any combination of days, and (value
    /// &amp; DaysOfTheWeek.Monday) != 0 tests for Monday.
    /// </summary>
    [System.Serializable]
    [System.Flags]
    public enum DaysOfTheWeek
    {
        [System.Xml.Serialization.XmlEnum]
        Sunday = 1,
        [System.Xml.Serialization.XmlEnum]
        Monday = 2,
        [System.Xml.Serialization.XmlEnum]
        Tuesday = 4,
        [System.Xml.Serialization.XmlEnum]
        Wednesday = 8,
        [System.Xml.Serialization.XmlEnum]
        Thursday = 16,
        [System.Xml.Serialization.XmlEnum]
        Friday = 32,
        [System.Xml.Serialization.XmlEnum]
        Saturday = 64,
        [System.Xml.Serialization.XmlEnum]
        All = 255
    }
}
