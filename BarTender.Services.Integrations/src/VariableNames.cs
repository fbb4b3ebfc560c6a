namespace BarTender.Services.Integrations
{
    /// <summary>
    /// Names of deployment variables; several constants share one string, so they address the same
    /// variable.
    /// </summary>
    public class VariableNames
    {
        ///<summary>The named variable for the original event data.</summary>
        public const string OriginalEventData = "InitialEventData";
        ///<summary>The named variable for the event data.</summary>
        public const string EventData = "EventData";
        ///<summary>The named variable for the current time.</summary>
        public const string EventTime = "EventTime";
        ///<summary>The named variable for the current date.</summary>
        public const string EventDate = "EventDate";

        ///<summary>The named variable for the integration file name.</summary>
        public const string IntegrationFileName = "IntegrationFileName";
        ///<summary>The named variable for the integration file path.</summary>
        public const string IntegrationFilePath = "IntegrationFilePath";
        ///<summary>The named variable for the integration file folder.</summary>
        public const string IntegrationFileFolder = "IntegrationFileFolder";
        ///<summary>The named variable for the integration file name without its extension.</summary>
        public const string IntegrationFileNameWithoutExtension = "IntegrationFileNameWithoutExtension";
        ///<summary>The named variable for the integration name as it can appear on the site.</summary>
        public const string IntegrationName = "IntegrationName";
        ///<summary>The named variable for the integration description.</summary>
        public const string IntegrationDescription = "IntegrationDescription";
        ///<summary>The named variable for the integration configuration name.</summary>
        public const string ConfigurationName = "ConfigurationName";

        ///<summary>The named variable for the last error message.</summary>
        public const string LastErrorMessage = "LastErrorMessage";
        ///<summary>The named variable for the last error ID.</summary>
        public const string LastErrorIdentifier = "LastErrorIdentifier";

        ///<summary>Response from WriteMessageQueueAction.</summary>
        public const string BTXMLCommandResponse = "Response";

        ///<summary>The variables for the event or file trigger time and date.</summary>
        public const string CurrentTime = "CurrentTime";
        /// <summary>
        /// Parts of the trigger time and date, set by the event or file trigger.
        /// </summary>
        public const string CurrentTimeHour = "CurrentTimeHour";
        public const string CurrentTimeMinute = "CurrentTimeMinute";
        public const string CurrentTimeSeconds = "CurrentTimeSeconds";
        public const string CurrentDate = "CurrentDate";
        public const string CurrentDateMonth = "CurrentDateMonth";
        public const string CurrentDateDay = "CurrentDateDay";
        public const string CurrentDateYear = "CurrentDateYear";

        /// <summary>
        /// The name of the default printer on the workstation on which BarTender software is being run on.
        /// </summary>
        public const string DefaultPrinterName = "DefaultPrinterName";

        ///<summary>The local name of the computer that is hosting the process.</summary>
        public const string ComputerName = "ComputerName";

        ///<summary>The name of the current user when the action is executed.</summary>
        public const string UserName = "UserName";

        ///<summary>The name of this application.</summary>
        public const string ApplicationName = "ApplicationName";

        ///<summary>The IP Address of the client that has connected.</summary>
        public const string SocketClientIPAddress = "SocketClientIPAddress";

        ///<summary>The port that the incoming socket connection is using.</summary>
        public const string SocketPort = "SocketPort";

        ///<summary>The file we read</summary>
        public const string DetectedFileName = "DetectedFileName";
        /// <summary>
        /// Name parts of the file that was read.
        /// </summary>
        public const string DetectedFileNameWithoutExtension = "DetectedFileNameWithoutExtension";
        public const string DetectedFilePath = "DetectedFilePath";
        public const string DetectedFileFolder = "DetectedFileFolder";

        ///<summary>The file we write</summary>
        public const string FileName = "FileName";
        /// <summary>
        /// Name parts of the file written; FilePath is shared with SavedFilePath.
        /// </summary>
        public const string FileNameWithoutExtension = "FileNameWithoutExtension";
        public const string FilePath = "FilePath";
        public const string FileFolder = "FileFolder";

        /// <summary>
        /// Storage site variable name.
        /// </summary>
        public const string FileStorageSite = "FileStorageSite";

        //Serial Port
        public const string SerialPortName = "SerialPortName";

        // Email Subject
        public const string EmailSubject = "EmailSubject";

        /// <summary>
        /// Header fields of a received email, each stored as its own variable.
        /// </summary>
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

        /// <summary>
        /// Name of the attachment currently being processed.
        /// </summary>
        public const string CurrentEmailAttachmentName = "CurrentEmailAttachmentName";

        /// <summary>
        /// The same "Response" variable as the BTXML, command, print, batch and HTTP responses.
        /// </summary>
        public const string EventResponse = "Response";

        /// <summary>
        /// Details of an incoming HTTP request.
        /// </summary>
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

        /// <summary>
        /// Address and port of the connected client.
        /// </summary>
        public const string ClientAddress = "ClientAddress";

        public const string ClientPort = "ClientPort";

        public const string HttpUserName = "HttpUserName";

        /// <summary>
        /// Connection string variable name.
        /// </summary>
        public const string DatabaseConnectionString = "DatabaseConnectionString";

        /// <summary>
        /// The serial, socket, transform and file contents all write "EventData"; only their byte
        /// variants have separate names.
        /// </summary>
        public const string SerialPortContents = "EventData";
        public const string SerialPortContentsBytes = "SerialPortContentsBytes";

        public const string SocketContents = "EventData";
        public const string SocketContentsBytes = "SocketContentsBytes";

        public const string TransformOutput = "EventData";

        /// <summary>
        /// The same name as FileName, so a wait result replaces the written file name.
        /// </summary>
        public const string WaitFileName = "FileName";

        public const string FileContents = "EventData";
        public const string FileContentsBytes = "FileContentsBytes";

        //Shell Command

        public const string ShellCommandOutput = "ShellCommandOutput";
        /// <summary>
        /// The default name for CommandErrorVariable in ShellCommandAction.
        /// </summary>
        public const string ShellCommandErrors = "ShellCommandErrors";
        /// <summary>
        /// Exceptions from a shell command.
        /// </summary>
        public const string ShellCommandExceptions = "ShellCommandExceptions";

        /// <summary>
        /// Command-line response, script and command line variable names.
        /// </summary>
        public const string CommandResponse = "Response";
        public const string CommandBTXML = "CommandLineBTXMLScript";
        public const string CommandLine = "CommandLine";

        public const string PrintResponse = "Response";
        /// <summary>
        /// Print script variable; its response also uses "Response".
        /// </summary>
        public const string PrintBTXML = "PrintBTXMLScript";

        public const string BatchResponse = "Response";
        /// <summary>
        /// Batch print status and messages.
        /// </summary>
        public const string PrintJobStatus = "PrintJobStatus";
        public const string PrintJobMessages = "PrintJobMessages";

        /// <summary>
        /// The same name as FilePath.
        /// </summary>
        public const string SavedFilePath = "FilePath";

        //HTTP Deployments.
        public const string HTTPRequestResponse = "Response";
        /// <summary>
        /// Results of HTTP deployments.
        /// </summary>
        public const string StatusCode = "StatusCode";
        public const string DeployedIntegrationFile = "DeployedIntegrationFile";
        public const string DeploymentTimeStamp = "DeploymentTimeStamp";

        //DatabaseRecordSet
        public const string RecordSetRecordCount = "RecordCount";
        /// <summary>
        /// Record count and current record of a record set.
        /// </summary>
        public const string CurrentRecordSet = "CurrentRecord";

    }
}
