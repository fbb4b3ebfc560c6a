/*
 * Collects, as string constants, the names of variables that triggers and actions publish, plus
 * helpers that test, tag and migrate names. Several constants share one value, so different
 * sources write the same variable: four map to EventData, six to Response, and WaitFileName and
 * SavedFilePath reuse FileName and FilePath. FindName treats every public string field as a known
 * name, ignoring case, and GetVariableWithTags uses it to decide whether to wrap a name in percent
 * signs. CorrectLegacyNames rewrites old display names in text to their current %name% form
 * through the legacy table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Seagull.Integrations
{
    public class VariableNames
    {
        //Trigger contents
        public const string OriginalEventData = "InitialEventData";
        public const string EventData = "EventData";
        public const string EventTime = "EventTime";
        public const string EventDate = "EventDate";
        public const string IntegrationFileName = "IntegrationFileName";
        public const string IntegrationFilePath = "IntegrationFilePath";
        public const string IntegrationFileFolder = "IntegrationFileFolder";
        public const string IntegrationFileNameWithoutExtension = "IntegrationFileNameWithoutExtension";
        public const string IntegrationName = "IntegrationName";
        public const string IntegrationDescription = "IntegrationDescription";

        /// <summary>
        /// Maps old display names to current names for CorrectLegacyNames. The constants are
        /// inlined at compile time, so it does not matter that some are declared further down. Keys
        /// are matched case-sensitively. Trigger File Name becomes FilePath, Trigger File Path
        /// becomes FileFolder, BTXML Command Response becomes Response, and Original Trigger
        /// Contents becomes InitialEventData.
        /// </summary>
        public static readonly Dictionary<string, string> _LegacyCompatibleToNewNamesTable =
            new Dictionary<string, string>
            {
                {"Trigger File Name", FilePath},
                {"Trigger Base File Name", FileNameWithoutExtension},
                {"Trigger File Path", FileFolder},
                {"Trigger Contents", EventData},
                {"Original Trigger Contents", OriginalEventData},
                {"BTXML Command Response", BTXMLCommandResponse},
                {"E-mail Subject", EmailSubject}
            };
        public const string ConfigurationName = "ConfigurationName";


        //Constants
        public const string LastErrorMessage = "LastErrorMessage";
        public const string LastErrorIdentifier = "LastErrorIdentifier";
        /// <summary>
        /// Shares the value Response with the other response constants below, so all of them name
        /// one variable.
        /// </summary>
        public const string BTXMLCommandResponse = "Response";

        //System
        public const string CurrentTime = "CurrentTime";
        public const string CurrentTimeHour = "CurrentTimeHour";
        public const string CurrentTimeMinute = "CurrentTimeMinute";
        public const string CurrentTimeSeconds = "CurrentTimeSeconds";
        public const string CurrentDate = "CurrentDate";
        public const string CurrentDateMonth = "CurrentDateMonth";
        public const string CurrentDateDay = "CurrentDateDay";
        public const string CurrentDateYear = "CurrentDateYear";
        public const string DefaultPrinterName = "DefaultPrinterName";
        public const string ComputerName = "ComputerName";
        public const string UserName = "UserName";
        public const string ApplicationName = "ApplicationName";


        //Socket
        public const string SocketClientIPAddress = "SocketClientIPAddress";
        public const string SocketPort = "SocketPort";
        public const string DetectedFileName = "DetectedFileName";
        public const string DetectedFileNameWithoutExtension = "DetectedFileNameWithoutExtension";
        public const string DetectedFilePath = "DetectedFilePath";
        public const string DetectedFileFolder = "DetectedFileFolder";

        //File Trigger
        public const string FileName = "FileName";
        public const string FileNameWithoutExtension = "FileNameWithoutExtension";
        public const string FilePath = "FilePath";
        public const string FileFolder = "FileFolder";
        public const string FileStorageSite = "FileStorageSite";

        //Serial Trigger
        public const string SerialPortName = "SerialPortName";

        //EMail trigger
        public const string EmailSubject = "EmailSubject";
        public const string EmailFrom = "EmailFrom";
        public const string EmailTo = "EmailTo";
        public const string EmailCC = "EmailCC";
        public const string EmailBCC = "EmailBCC";
        public const string EmailSender = "EmailSender";
        public const string EmailContentDescription = "EmailContentDescription";
        public const string EmailContentLocation = "EmailContentLocation";
        public const string EmailContentType = "EmailContentType";
        public const string EmailImportance = "EmailImportance";
        public const string EmailDateReceived = "EmailDateReceived";
        public const string EmailDateSent = "EmailDateSent";
        public const string EmailMessageID = "EmailMessageID";
        public const string EmailMimeVersion = "EmailMimeVersion";
        public const string EmailReplyTo = "EmailReplyTo";
        public const string CurrentEmailAttachmentName = "CurrentEmailAttachmentName";
        
        // Custom Code trigger
        public const string EventResponse = "Response";

        //Http Listener
        public const string UserAgent = "UserAgent";
        public const string UserHostAddress = "UserHostAddress";
        public const string UserHostName = "UserHostName";
        public const string BodyContentType = "BodyContentType";
        public const string HttpMethod = "HttpMethod";
        public const string Url = "Url";
        public const string UrlHost = "UrlHost";
        public const string UrlAbsolutePath = "UrlAbsolutePath";
        public const string UrlAbsoluteUri = "UrlAbsoluteUri";
        public const string UrlPort = "UrlPort";
        public const string UrlPathAndQuery = "UrlPathAndQuery";
        public const string ClientAddress = "ClientAddress";
        public const string ClientPort = "ClientPort";
        public const string HttpUserName = "HttpUserName";


        //Database
        public const string DatabaseConnectionString = "DatabaseConnectionString";

        //Serial
        public const string SerialPortContents = "EventData";
        /// <summary>
        /// Raw bytes get their own name per source, while the text forms of serial, socket,
        /// transform and file data all use EventData.
        /// </summary>
        public const string SerialPortContentsBytes = "SerialPortContentsBytes";

        //Socket
        public const string SocketContents = "EventData";
        public const string SocketContentsBytes = "SocketContentsBytes";

        //Transform
        public const string TransformOutput = "EventData";

        //Wait File
        public const string WaitFileName = "FileName";

        //File Action
        public const string FileContents = "EventData";
        public const string FileContentsBytes = "FileContentsBytes";

        //Shell Command
        public const string ShellCommandOutput = "ShellCommandOutput";
        public const string ShellCommandErrors = "ShellCommandErrors";
        public const string ShellCommandExceptions = "ShellCommandExceptions";

        //Command BTXML
        public const string CommandResponse = "Response";
        public const string CommandBTXML = "CommandLineBTXMLScript";
        public const string CommandLine = "CommandLine";

        //Print BTXML
        public const string PrintResponse = "Response";
        public const string PrintBTXML = "PrintBTXMLScript";

        //Batch File
        public const string BatchResponse = "Response";

        //PrintScheduler File
        public const string PrintJobStatus = "PrintJobStatus";
        public const string PrintJobMessages = "PrintJobMessages";


        //Save File
        public const string SavedFilePath = "FilePath";

        //HTTP Request
        public const string HTTPRequestResponse = "Response";
        public const string StatusCode = "StatusCode";

        //Set Variables
        //customer specified

        //Utility
        public const string DeployedIntegrationFile = "DeployedIntegrationFile";
        public const string DeploymentTimeStamp = "DeploymentTimeStamp";

        //Record Set
        public const string RecordSetRecordCount = "RecordCount";
        public const string CurrentRecordSet = "CurrentRecord";


        //Internal persistent file info
        public const string InternalSaveTriggerEventFileInfo = "%__internal_save_trigger_event_file_info__%";

        //Internal action summary variable
        public const string InternalActionSummaryVariable = "%__internal_ActionSummaryVariable_{271E0413-7AD2-4B56-BB47-701D8702C5E8}__%";

        /// <summary>
        /// Reflects over the public fields on every call and returns true when any string field's
        /// value equals variableName ignoring case; the legacy table is skipped because it is not a
        /// string. Values are compared as stored, so the internal names match only with their
        /// percent signs. Example: eventdata gives true, MyVar false, null false.
        /// </summary>
        public static bool FindName(string variableName)
        {
            foreach (var item in typeof(VariableNames).GetFields())
            {
                if (item.FieldType == typeof(string) &&
                    string.Equals(variableName, item.GetValue(null) as string,
                        StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps a known name in percent signs, so EventData becomes %EventData%; unknown names
        /// come back unchanged.
        /// </summary>
        public static string GetVariableWithTags(string name)
        {
            if (!FindName(name))
                return name;
            return string.Format("%{0}%", name);
        }

        /// <summary>
        /// Runs two passes with the same evaluator: first every &lt;...&gt; span without &lt;, &gt;
        /// or ^ inside, then every %...% pair. A span whose inner text is a table key becomes
        /// %NewName%, anything else stays. Example: Path &lt;Trigger File Name&gt; and %Trigger
        /// Contents% becomes Path %FilePath% and %EventData%. Null or empty text is returned as is.
        /// </summary>
        public static string CorrectLegacyNames(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            System.Text.RegularExpressions.MatchEvaluator evaluator = (System.Text.RegularExpressions.Match match) =>
            {
                if (!_LegacyCompatibleToNewNamesTable.ContainsKey(match.Groups[2].Value))
                    return match.Value;
                return string.Format("%{0}%",
                    _LegacyCompatibleToNewNamesTable[match.Groups[2].Value]);
            };

            System.Text.RegularExpressions.Regex regex =
                new System.Text.RegularExpressions.Regex(@"(<)([^<^>]+)(>)");

            string newString = regex.Replace(text, evaluator);

            // The lazy pattern pairs percent signs from left to right, so in 50% off %Trigger
            // Contents% it matches % off % and the legacy name stays. Names converted by the first
            // pass are not keys and are left alone.
            regex =
                new System.Text.RegularExpressions.Regex(@"(%)(.*?)(%)");

            return regex.Replace(newString, evaluator);

        }

        /// <summary>
        /// Checks to see whether a variable name is an internal variable name.
        /// An internal variable name is defined to be one starting with "__internal" and ending with double-underscore,
        /// optionally enclosed in percent signs, e.g., __internal_myVariable__, %__internal_var123__%
        /// </summary>
        /// <param name="variableName">Variable name to check</param>
        public static bool IsInternalVariable(string variableName)
        {
            // Null or blank names are never internal.
            if (string.IsNullOrWhiteSpace(variableName))
                return false;

            // Whitespace is trimmed first, then every leading and trailing percent sign, so
            // %%__internal_x__%% counts as internal. The checks are case-sensitive, so
            // __Internal_x__ does not; both internal constants above pass.
            string clearName = variableName.Trim().Trim(new char[] { '%' });

            return clearName.StartsWith("__internal") && clearName.EndsWith("__");
        }
    }
}
