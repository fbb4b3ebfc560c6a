using System;
using System.Net.Mail;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Seagull.Framework.Serialization;
using System.Xml;
using BarTender.Services.Integrations;
using BarTender.Services.Integrations.Integrations;
using System.Net.Mime;

namespace BarTender.Services.Integrations.Actions
{
    #region RenameFileAction Class

    /// <summary>Renames a file by changing the document name in the directory where it resides.</summary>
    [Serializable]
    [XmlRoot("RenameFileAction")]
    public class RenameFileAction : IntegrationAction
    {
        #region Initialization

        /// <summary>Instantiates a new RenameFileAction and initializes its property values.</summary>
        public RenameFileAction()
        {
            InitializeProperties_RenameFileAction();
        }

        /// <summary>Initializes the property values of the RenameFileAction.</summary>
        public void InitializeProperties_RenameFileAction()
        {
            // Both targets start as empty FileTarget objects rather than null, and both are always
            // written.
            SourceFile = new FileTarget();
            DestinationFile = new FileTarget();
            Overwrite = false;

            // TypeName is derived from Name, so Name must be assigned first.
            Name = Properties.Resources.DefaultValue_RenameFileAction_Name;
            TypeName = MakeActionTypeName(Name);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Defines a file whose name is to be changed.
        /// </summary>
        [XmlElement]
        public FileTarget SourceFile { get; set; }

        /// <summary>
        /// Defines the new name for the source file.
        /// </summary>
        [XmlElement]
        public FileTarget DestinationFile { get; set; }

        /// <summary>
        /// Overwrite is false by default, and the false value is not written.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Overwrite { get; set; }
        #endregion
    }
    #endregion

    #region ReadSocketClientAction Class

    /// <summary>Waits for data to arrive from a device connected via a socket.</summary>
    [Serializable]
    [XmlRoot("ReadSocketClientAction")]
    public class ReadSocketClientAction : SocketAction
    {
        #region Initialization

        /// <summary>Instantiates a new ReadSocketClientAction and initializes its property values.</summary>
        public ReadSocketClientAction()
        {
            InitializeProperties_ReadSocketClientAction();
        }

        /// <summary>Initializes the property values of the ReadSocketClientAction.</summary>
        public void InitializeProperties_ReadSocketClientAction()
        {
            // TypeName is derived from Name, so Name must be assigned first.
            Name = Properties.Resources.DefaultValue_ReadSocketDataAction_Name;
            TypeName = MakeActionTypeName(Name);

            ReadFromInboundConnection = false;
            // ReadTimeout has no DefaultValue, so it is written even when it is 0.
            ReadTimeout = 0;
            // The empty strings here are matched by DefaultValue("") and by the ShouldSerialize
            // methods below, so an empty message is never written.
            WelcomeMessage = (SerializableString)String.Empty;
            ResponseMessage = (SerializableString)String.Empty;

            // The default trigger event is an idle event. Only the four subtypes listed on
            // TriggerEvent can round-trip through XML.
            TriggerEvent = new IdleStreamDataEvent(200);
            ContentData = new ContentData();
            DataContentVariable = "EventData";
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Specifies whether this action reads from the inbound connection that invoked the integration.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool ReadFromInboundConnection { get; set; }

        /// <summary>
        /// Specifies the timeout (in milliseconds) for reading from the inbound connection.
        /// </summary>
        [XmlAttribute]
        public int ReadTimeout { get; set; }

        /// <summary>
        /// This message will be sent when the client endpoint opens a connection.
        /// </summary>
        [DefaultValue("")]
        [XmlElement]
        public SerializableString WelcomeMessage { get; set; }

        /// <summary>
        /// The Message to send in response to the client.
        /// </summary>
        [DefaultValue("")]
        [XmlElement]
        public SerializableString ResponseMessage { get; set; }

        /// <summary>
        /// Specifies an event that tells this action to stop waiting for incoming data.
        /// </summary>
        [XmlElement("TriggerEvent.Disconnected", typeof(DisconnectedStreamDataEvent))]
        [XmlElement("TriggerEvent.Idle", typeof(IdleStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterSequence", typeof(CharacterSequenceStreamDataEvent))]
        [XmlElement("TriggerEvent.CharacterNumber", typeof(CharacterNumberStreamDataEvent))]
        public StreamDataEvent TriggerEvent { get; set; }

        /// <summary>
        /// ContentData has no DefaultValue, so it is always written when it is not null.
        /// </summary>
        [XmlElement]
        public ContentData ContentData { get; set; }

        /// <summary>
        /// This must stay equal to the "EventData" value set in the initializer.
        /// </summary>
        [DefaultValue("EventData")]
        [XmlAttribute]
        public string DataContentVariable { get; set; }
        #endregion

        #region ShouldSerialize methods
        
        /// <summary>
        /// Returns whether to serialize the WelcomeMessage member.
        /// </summary>
        /// <returns>true if the member is not null or empty, otherwise false.</returns>
        public bool ShouldSerializeWelcomeMessage()
        {
            // Null and empty both count as absent, so either one reloads as the constructor's
            // empty string.
            return !string.IsNullOrEmpty((string)WelcomeMessage);
        }

        /// <summary>
        /// Returns whether to serialize the ResponseMessage member.
        /// </summary>
        /// <returns>true if the member is not null or empty, otherwise false.</returns>
        public bool ShouldSerializeResponseMessage()
        {
            // Null and empty both count as absent, so either one reloads as the constructor's
            // empty string.
            return !string.IsNullOrEmpty((string)ResponseMessage);
        }

        #endregion
    }
    #endregion

    #region PrintAction Class
    
    /// <summary>Opens a BarTender document, optionally modifies it, and prints it.</summary>
    [XmlRoot("PrintAction")]
    [Serializable]
    public class PrintAction : PrintActionBase
    {
        #region Initialization

        /// <summary>Instantiates a new PrintAction and initializes its property values.</summary>
        public PrintAction()
        {
            InitializeProperties_PrintAction();
        }

        /// <summary>Initializes the property values of the PrintAction.</summary>
        public void InitializeProperties_PrintAction()
        {
            // Every default in this initializer must equal the DefaultValue on its property.
            // Otherwise an omitted attribute reloads with a different value.
            Document = string.Empty;
            Printer = string.Empty;
            SaveAfterPrint = true;
            CloseDocumentAfterPrint = false;
            PaperTray = string.Empty;
            CopiesPerSerialNumber = string.Empty;
            SerialNumbers = string.Empty;
            RecordRange = string.Empty;
            JobName = string.Empty;
            WaitForPrintJobToComplete = true;
            PrintJobTimeout = 0;
            UseDatabase = true;
            // By default the action retries once after an engine failure.
            MaximumRetriesOnEngineFailure = 1;
            ResendFailedJobs = true;
            AllowStaticGraphics = true;
            AllowStaticObjects = true;
            AllowVariableDataOptimization = true;
            AllowSerialization = true;
            AllowGraphicsCaching = false;
            AllowFormatCaching = false;
            WarnWhenUsingTrueTypeFonts = false;
            // The collections are created empty, never null. Their ShouldSerialize methods leave
            // out empty collections, so a reload yields empty collections again.
            MediaHandling = new MediaHandling();
            NamedDataSources = new SerializableBinaryStringDictionary();
            QueryPrompts = new List<QueryPromptData>();
            RecordSets = new List<RecordSetData>();
            PrintServer = string.Empty;
            Asynchronous = false;

            Name = Properties.Resources.DefaultValue_PrintAction_Name;
            PrintResponseVariable = "Response";
            // 1000 milliseconds is one second between polls, and it must equal the DefaultValue on
            // PollingSleepTime.
            PollingSleepTime = 1000;
            IsInteractive = false;
        }

        #endregion

        #region Properties

        [XmlAttribute]
        [DefaultValue("")]
        public string Document { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string Printer { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string PaperTray { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool SaveAfterPrint { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool CloseDocumentAfterPrint { get; set; }

        [DefaultValue("")]
        [XmlAttribute]
        public string CopiesPerSerialNumber { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string SerialNumbers { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string RecordRange { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string JobName { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool WaitForPrintJobToComplete { get; set; }

        /// <summary>
        /// PrintJobTimeout defaults to 0, and the 0 value is not written.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int PrintJobTimeout { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool UseDatabase { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool AllowFormatCaching { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool AllowGraphicsCaching { get; set; }

        [DefaultValue(true)]
        [XmlAttribute]
        public bool AllowSerialization { get; set; }

        [DefaultValue(true)]
        [XmlAttribute]
        public bool AllowStaticGraphics { get; set; }

        [DefaultValue(true)]
        [XmlAttribute]
        public bool AllowStaticObjects { get; set; }

        [DefaultValue(true)]
        [XmlAttribute]
        public bool AllowVariableDataOptimization { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool WarnWhenUsingTrueTypeFonts { get; set; }

        [XmlElement]
        public MediaHandling MediaHandling { get; set; }
        /// <summary>
        /// Determines whether the MediaHandling property should be serialized.
        /// </summary>
        /// <returns>Whether the MediaHandling property should be serialized.</returns>
        public bool ShouldSerializeMediaHandling()
        {
            // MediaHandling is left out when it is null or when its action is DriverSettings. In
            // both cases the reader gets the constructor's new MediaHandling.
            return this.MediaHandling != null && this.MediaHandling.Action != MediaHandlingAction.DriverSettings;
        }
        
        [XmlElement]
        public List<RecordSetData> RecordSets { get; set; }
        /// <summary>
        /// Determines whether the RecordSets property should be serialized.
        /// </summary>
        /// <returns>Whether the RecordSets property should be serialized.</returns>
        public bool ShouldSerializeRecordSets()
        {
            // A null list and an empty list are both left out.
            return ( this.RecordSets != null && this.RecordSets.Count > 0 );
        }

        /// <summary>Specifies named database data sources for use by the action.</summary>
        public SerializableBinaryStringDictionary NamedDataSources { get; set; }
        /// <summary>
        /// Determines whether the NamedDataSources property should be serialized.
        /// </summary>
        /// <returns>Whether the NamedDataSources property should be serialized.</returns>
        public bool ShouldSerializeNamedDataSources()
        {
            // A null dictionary and an empty dictionary are both left out.
            return (this.NamedDataSources != null && this.NamedDataSources.Count > 0);
        }

        [XmlElement]
        public List<QueryPromptData> QueryPrompts { get; set; }
        /// <summary>
        /// Determines whether the QueryPrompts property should be serialized.
        /// </summary>
        /// <returns>Whether the QueryPrompts property should be serialized.</returns>
        public bool ShouldSerializeQueryPrompts()
        {
            // A null list and an empty list are both left out.
            return (this.QueryPrompts != null && this.QueryPrompts.Count > 0);
        }
        [DefaultValue("")]
        [XmlAttribute]
        public string PrintServer { get; set; }


        [DefaultValue(false)]
        [XmlAttribute]
        public bool Asynchronous { get; set; }

        [DefaultValue("Response")]
        [XmlAttribute]
        public string PrintResponseVariable { get; set; }

        [XmlAttribute]
        [DefaultValue(1000)]
        public int PollingSleepTime { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsInteractive { get; set; }

        /// <summary>
        /// Specifies the maximum number of retries when the print engine fails.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(1)]
        public int MaximumRetriesOnEngineFailure { get; set; }

        /// <summary>
        /// Specifies whether failed print jobs are sent again.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool ResendFailedJobs { get; set; }
        #endregion

    }
    #endregion

    #region MailAttachment Class

    /// <summary>Represents an attachment to a message sent by an action, and defines a data source, 
    /// content type, and encoding to use for the file.</summary>
    [XmlRoot("MailAttachment")]
    [Serializable]
    public class MailAttachment
    {
        public MailAttachment()
        {
            // Source starts as an empty DataTarget, so ToAttachment can read it without a null
            // check.
            Source = new DataTarget();
            ContentType = MailContentType.TextPlain;
            Name = String.Empty;
            NameEncoding = ActionTextEncoding.WindowsDefault;
            ContentEncoding = ActionTextEncoding.WindowsDefault;
            // Base64 must stay equal to its DefaultValue so that an omitted attribute reloads as
            // Base64.
            TransferEncoding = TransferEncoding.Base64;
        }

        /// <summary>The data source of the attachment.</summary>
        [XmlElement]
        public DataTarget Source { get; set; }

        /// <summary>Specifies the content type of the Source value.</summary>
        [XmlElement]
        [DefaultValue(MailContentType.TextPlain)]
        public MailContentType ContentType { get; set; }

        [DefaultValue("")]
        [XmlAttribute]
        public string Name { get; set;}

        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.WindowsDefault)]
        public ActionTextEncoding NameEncoding { get; set; }

        [XmlAttribute]
        [DefaultValue(ActionTextEncoding.WindowsDefault)]
        public ActionTextEncoding ContentEncoding { get; set; }

        [XmlAttribute]
        [DefaultValue(TransferEncoding.Base64)]
        public TransferEncoding TransferEncoding { get; set; }

        /// <summary>
        /// The attachment keeps the memory stream open; the stream is released when the attachment
        /// is disposed.
        /// </summary>
        internal Attachment ToAttachment()
        {
            // Raw bytes take priority. The string Value is encoded with ContentEncoding only when
            // ValueBytes is null.
            byte[] valueBytes = Source.ValueBytes ?? ContentEncoding.ToSystemTextEncoding().GetBytes((string)Source.Value);
            MemoryStream bufferStream = new MemoryStream(valueBytes);
            Attachment attachment = new Attachment(bufferStream, ContentType.ToSystemContentType());
            attachment.Name = Name;
            attachment.NameEncoding = NameEncoding.ToSystemTextEncoding();
            // The serialized TransferEncoding is copied to the attachment as it is.
            attachment.TransferEncoding = this.TransferEncoding;

            // File metadata is used only when the source is a file data system with a non-blank
            // path.
            string attachmentFilePath = (Source.DataSystem is FileDataSystem) ? ((FileDataSystem)Source.DataSystem).File.Path : null;
            if (!string.IsNullOrWhiteSpace(attachmentFilePath))
            {
                ContentDisposition contentDisposition = attachment.ContentDisposition;
                // The file must exist when this runs, because these calls read its times and
                // length from disk.
                contentDisposition.CreationDate = File.GetCreationTime(attachmentFilePath);
                contentDisposition.ModificationDate = File.GetLastWriteTime(attachmentFilePath);
                contentDisposition.ReadDate = File.GetLastAccessTime(attachmentFilePath);
                // Size is the length of the file on disk, which can differ from the length of the
                // buffered bytes.
                contentDisposition.Size = new FileInfo(attachmentFilePath).Length;
                contentDisposition.DispositionType = "attachment";
                // Only the last segment of Name is kept. For example, "C:\out\label.txt" becomes
                // "label.txt".
                contentDisposition.FileName = Path.GetFileName(Name);
            }
            else
            {
                // For non-file data the charset is named instead, so the receiver can decode the
                // bytes encoded on line 707.
                attachment.ContentType.CharSet = ContentEncoding.ToSystemTextEncoding().WebName;
            }
            
            return attachment;
        }
    }
    #endregion
}
