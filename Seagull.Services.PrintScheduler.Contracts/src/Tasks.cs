using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Seagull.Services.PrintScheduler.Contracts
{
    /// <summary>A task of the print scheduler: what the client asks, and the status and messages the service answers.</summary>
    [DataContract]
    [KnownType(typeof(PrintSchedulerBTXMLTask))]
    [KnownType(typeof(PrintSchedulerPrintTask))]
    [KnownType(typeof(PrintSchedulerGetDocumentTask))]
    [KnownType(typeof(PrintSchedulerExportFormatToImageTask))]
    [KnownType(typeof(PrintSchedulerExportPrintPreviewToImageTask))]
    public class PrintSchedulerTask
    {
        public PrintSchedulerTask()
        {
            Response = new List<PrintSchedulerTaskMessage>();
        }

        [DataMember] public string ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public PrintSchedulerTaskStatus PrintStatus { get; set; }
        [DataMember] public List<PrintSchedulerTaskMessage> Response { get; set; }
        [DataMember] public bool TreatErrorMessagesAsFailure { get; set; }
        [DataMember] public int MaximumRetriesOnEngineFailure { get; set; }
        [DataMember] public bool IsInteractiveTask { get; set; }
        [DataMember] public string InteractiveUserName { get; set; }
    }

    [DataContract]
    public class PrintSchedulerTaskMessage
    {
        [DataMember] public string Category { get; set; }
        [DataMember] public int ID { get; set; }
        [DataMember] public MessageSeverity Severity { get; set; }
        [DataMember] public string Text { get; set; }
    }

    /// <summary>An XML script batch and the engine's XML response to it.</summary>
    [DataContract]
    public class PrintSchedulerBTXMLTask : PrintSchedulerTask
    {
        [DataMember] public string XMLScript { get; set; }
        [DataMember] public bool CloseDocumentsAfterCompletion { get; set; }
        [DataMember] public string XmlResponse { get; set; }
    }

    /// <summary>The print setup and named values applied to a document before it is printed or exported.</summary>
    [DataContract]
    public class DocumentProperties
    {
        public DocumentProperties()
        {
            StartingPosition = -1;
            NamedDataSourceFields = new Dictionary<string, string>();
            DataEntryFields = new Dictionary<string, string>();
            QueryPromptFields = new Dictionary<string, string>();
        }

        [DataMember] public string Printer { get; set; }
        [DataMember] public int SerialNumbers { get; set; }
        [DataMember] public int CopiesPerSerialNumber { get; set; }
        [DataMember] public string RecordRange { get; set; }
        [DataMember] public bool ReloadTextDatabaseFieldChanged { get; set; }
        [DataMember] public bool ReloadTextDatabaseFields { get; set; }
        /// <summary>The starting label position; negative leaves the document's.</summary>
        [DataMember] public int StartingPosition { get; set; }
        [DataMember] public Dictionary<string, string> NamedDataSourceFields { get; set; }
        [DataMember] public Dictionary<string, string> DataEntryFields { get; set; }
        [DataMember] public Dictionary<string, string> QueryPromptFields { get; set; }
    }

    [DataContract]
    public class PrintSchedulerPrintTask : PrintSchedulerTask
    {
        [DataMember] public string Document { get; set; }
        [DataMember] public string DocumentPassword { get; set; }
        [DataMember] public string JobName { get; set; }
        [DataMember] public DocumentProperties DocumentProperties { get; set; }
        [DataMember] public bool SaveAfterPrint { get; set; }
        [DataMember] public SaveWhenPrintOption SaveAfterPrintOptions { get; set; }
        [DataMember] public SaveChangesPrintOption SaveChangesPrintOptions { get; set; }
        [DataMember] public bool CloseDocumentAfterPrint { get; set; }
    }

    /// <summary>
    /// A query of a document's properties by dotted path (e.g. PageSetup.PaperWidth): a value given is set on the
    /// document first; the answer holds every path's value.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Dictionary<string, object>))]
    [KnownType(typeof(List<object>))]
    [KnownType(typeof(BoxPrintMethod))]
    [KnownType(typeof(EllipsePrintMethod))]
    [KnownType(typeof(LinePrintMethod))]
    [KnownType(typeof(TextPrintMethod))]
    [KnownType(typeof(Shape))]
    [KnownType(typeof(Units))]
    [KnownType(typeof(Orientation))]
    [KnownType(typeof(SubstringType))]
    [KnownType(typeof(StartingCorners))]
    [KnownType(typeof(StartingPositionDirections))]
    [KnownType(typeof(InputDataFile))]
    [KnownType(typeof(PctExportType))]
    [KnownType(typeof(DatabaseDelimitation))]
    public class PrintSchedulerGetDocumentTask : PrintSchedulerTask
    {
        [DataMember] public string Format { get; set; }
        [DataMember] public string DocumentPassword { get; set; }
        [DataMember] public Dictionary<string, object> Paramaters { get; set; }
        [DataMember] public bool CloseDocumentAfterPrint { get; set; }
    }

    /// <summary>An export resolution: DPI when positive, else Width and Height when either is, else ImageResolution.</summary>
    [DataContract]
    public class Resolution
    {
        [DataMember] public int DPI { get; set; }
        [DataMember] public int Width { get; set; }
        [DataMember] public int Height { get; set; }
        [DataMember] public ImageResolution ImageResolution { get; set; }
    }

    [DataContract]
    public class PrintSchedulerExportFormatToImageTask : PrintSchedulerTask
    {
        public PrintSchedulerExportFormatToImageTask()
        {
            ImageType = ImageType.PNG;
            ColorDepth = ColorDepth.Colors24Bit;
            OverwriteOptions = OverwriteOptions.Overwrite;
        }

        [DataMember] public string LabelFormatFileName { get; set; }
        [DataMember] public string DocumentPassword { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public ImageType ImageType { get; set; }
        [DataMember] public ColorDepth ColorDepth { get; set; }
        [DataMember] public Resolution Resolution { get; set; }
        [DataMember] public DocumentProperties DocumentProperties { get; set; }
        [DataMember] public OverwriteOptions OverwriteOptions { get; set; }
        [DataMember] public bool CloseFormatAfterCompletion { get; set; }
    }

    [DataContract]
    public class PrintSchedulerExportPrintPreviewToImageTask : PrintSchedulerTask
    {
        public PrintSchedulerExportPrintPreviewToImageTask()
        {
            ImageType = ImageType.PNG;
            ColorDepth = ColorDepth.Colors24Bit;
            OverwriteOptions = OverwriteOptions.Overwrite;
        }

        [DataMember] public string LabelFormatFileName { get; set; }
        [DataMember] public string DocumentPassword { get; set; }
        [DataMember] public string Directory { get; set; }
        [DataMember] public string fileNameTemplate { get; set; }
        [DataMember] public ImageType ImageType { get; set; }
        [DataMember] public ColorDepth ColorDepth { get; set; }
        [DataMember] public Resolution Resolution { get; set; }
        [DataMember] public DocumentProperties DocumentProperties { get; set; }
        [DataMember] public string BackgroundColor { get; set; }
        [DataMember] public bool IncludeBorder { get; set; }
        [DataMember] public bool IncludeMargins { get; set; }
        [DataMember] public OverwriteOptions OverwriteOptions { get; set; }
        [DataMember] public string PageRange { get; set; }
        [DataMember] public bool CloseFormatAfterCompletion { get; set; }
        [DataMember] public int NumberOfPreviews { get; set; }
    }
}
