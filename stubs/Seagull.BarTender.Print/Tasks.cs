// Stand-in for the label engine SDK's print server tasks (Seagull.BarTender.PrintServer.Tasks): each task runs on an
// engine of the stand-in task manager to its result: a print job written to the spool folder, a blank image for an
// export, or the document's properties for a query. The engine's rendering is a host program that is not rebuilt.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Seagull.BarTender.Print;

namespace Seagull.BarTender.PrintServer.Tasks
{
    public abstract class Task
    {
        private bool _abortRequested;

        protected Task()
        {
            Messages = new Messages();
        }

        public string ID { get; set; }

        public string Name { get; set; }

        public TaskStatus Status { get; internal set; }

        public bool IsComplete
        {
            get { return Status != TaskStatus.None && Status != TaskStatus.Pending; }
        }

        public Exception Exception { get; private set; }

        public Messages Messages { get; private set; }

        public WindowsIdentity Identity { get; set; }

        public bool TreatErrorMessagesAsFailure { get; set; }

        public int MaximumRetriesOnEngineFailure { get; set; }

        public bool IsInteractiveTask { get; set; }

        public string InteractiveUserName { get; set; }

        /// <summary>Raised when the task has run to its result, when it was aborted, and when it failed.</summary>
        public event EventHandler<TaskEventArgs> Completed;

        public event EventHandler<TaskEventArgs> Aborted;

        public event EventHandler<TaskEventArgs> ErrorOccurred;

        protected abstract void OnRun();

        internal void Abort()
        {
            lock (this)
            {
                _abortRequested = true;
                if (Status == TaskStatus.Pending)
                    Status = TaskStatus.Aborted;
            }
        }

        /// <summary>
        /// Runs the task: an exception fails it, an error message fails it when error messages count as failure.
        /// </summary>
        internal void Execute(TaskEngine engine)
        {
            lock (this)
            {
                if (_abortRequested)
                    return;
            }
            TaskStatus status;
            try
            {
                OnRun();
                status = TreatErrorMessagesAsFailure && Messages.Any(m => m.Severity == MessageSeverity.Error) ? TaskStatus.Error : TaskStatus.Complete;
            }
            catch (Exception ex)
            {
                Exception = ex;
                Messages.Add(new Message(MessageSeverity.Error, "Print Engine", ex.Message));
                status = TaskStatus.Fail;
            }
            lock (this)
            {
                Status = _abortRequested ? TaskStatus.Aborted : status;
            }
            var handler = Status == TaskStatus.Complete ? Completed : Status == TaskStatus.Aborted ? Aborted : ErrorOccurred;
            if (handler != null)
                handler(this, new TaskEventArgs(this, engine));
        }
    }

    /// <summary>Runs a command line of the engine program: /F= the document, /PRN= the printer, /C= the copies, /P prints.</summary>
    public class PrintCommandLineTask : Task
    {
        public PrintCommandLineTask(string commandLine)
        {
            CommandLine = commandLine;
        }

        public string CommandLine { get; private set; }

        protected override void OnRun()
        {
            var switches = Regex.Matches(CommandLine ?? string.Empty, "/(\\w+)(?:=(\"[^\"]*\"|\\S+))?").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value.ToUpperInvariant(), m => m.Groups[2].Value.Trim('"'));
            string document;
            if (!switches.TryGetValue("F", out document) || document.Length == 0)
                throw new PrintEngineException(PrintEngineExceptionErrorCode.FileNotFound, "The command line names no document (/F).");
            var format = new LabelFormat(document);
            string value;
            if (switches.TryGetValue("PRN", out value))
                format.PrintSetup.PrinterName = value;
            if (switches.TryGetValue("C", out value) && value.Length > 0)
                format.PrintSetup.IdenticalCopiesOfLabel = int.Parse(value);
            if (switches.ContainsKey("P"))
                format.Print(Messages);
            else
                format.Open();
        }
    }

    /// <summary>
    /// Runs an XML script: each Print command prints its Format with its data-entry values, an ExportPrintPreviewToImage
    /// exports the preview; the response tells each result. An interactive script's Print of a document with a data-entry
    /// form and no values for it stops at the form: the response names the form's file, the form and its controls.
    /// </summary>
    public class XMLScriptTask : Task
    {
        private readonly string _script;

        public XMLScriptTask(string script, XMLSourceType sourceType, bool createMessages) : this(script, sourceType)
        {
        }

        public XMLScriptTask(string script, XMLSourceType sourceType)
        {
            _script = sourceType == XMLSourceType.ScriptFile ? File.ReadAllText(script) : script;
        }

        public bool CloseFormatsAfterCompletion { get; set; }

        public string XMLResponse { get; private set; }

        protected override void OnRun()
        {
            var script = XDocument.Parse(_script);
            var response = new XElement("Response", script.Root.Attribute("ID"));
            try
            {
                foreach (var command in script.Descendants("Command"))
                {
                    var answer = new XElement("Command");
                    response.Add(answer);
                    foreach (var print in command.Elements("Print"))
                    {
                        var result = new XElement("Print");
                        answer.Add(result);
                        var format = new LabelFormat((string)print.Element("Format"));
                        var form = (bool?)script.Root.Attribute("Interactive") == true && !print.Elements("DataEntryControl").Any() ? DataEntryForm(format.FileName) : null;
                        if (form != null)
                        {
                            result.Add(new XAttribute("JobLastStatus", "DataEntryRequired"), new XElement("DataEntry", new XElement("Forms", format.FileName),
                                new XElement("DataEntryForm", form.Attribute("Name"), form.Elements("Controls").Elements().Select(c => new XElement("DataEntryControl", c.Attribute("Name"), new XElement("Value"))))));
                            continue;
                        }
                        var setup = print.Element("PrintSetup");
                        if (setup != null)
                        {
                            format.PrintSetup.PrinterName = (string)setup.Element("Printer") ?? format.PrintSetup.PrinterName;
                            format.PrintSetup.IdenticalCopiesOfLabel = (int?)setup.Element("IdenticalCopiesOfLabel") ?? format.PrintSetup.IdenticalCopiesOfLabel;
                            format.PrintSetup.NumberOfSerializedLabels = (int?)setup.Element("NumberOfSerializedLabels") ?? format.PrintSetup.NumberOfSerializedLabels;
                        }
                        foreach (var subString in print.Descendants("NamedSubString"))
                            format.SubStrings.SetSubString((string)subString.Attribute("Name"), (string)subString.Element("Value") ?? subString.Value);
                        foreach (var control in print.Elements("DataEntryControl"))
                            format.Prompts.SetPrompt((string)control.Attribute("Name"), (string)control.Element("Value"));
                        format.PrintSetup.JobName = (string)print.Attribute("JobName") ?? Name;
                        result.Add(new XAttribute("JobName", format.PrintSetup.JobName ?? string.Empty));
                        format.Print(Messages);
                        result.Add(new XAttribute("JobCompleted", "true"), new XAttribute("JobLastStatus", "Printed"));
                    }
                }
                // The print preview of the script's format: one blank page, as a PDF or a PNG, named by the file name template.
                foreach (var export in script.Root.Elements("ExportPrintPreviewToImage"))
                {
                    var format = new LabelFormat((string)script.Descendants("Format").First());
                    format.Open();
                    format.PageSetup.Units = Units.Inches;
                    string page = Path.Combine((string)export.Element("Folder"), ((string)export.Element("FileNameTemplate")).Replace("%PageNumber%", "1"));
                    Directory.CreateDirectory(Path.GetDirectoryName(page));
                    if ((string)export.Element("ImageFormatType") == "PDF")
                        using (var pdf = new PdfSharp.Pdf.PdfDocument())
                        {
                            var pdfPage = pdf.AddPage();
                            pdfPage.Width = PdfSharp.Drawing.XUnit.FromInch(format.PageSetup.PaperWidth);
                            pdfPage.Height = PdfSharp.Drawing.XUnit.FromInch(format.PageSetup.PaperHeight);
                            pdf.Save(page);
                        }
                    else
                        using (var image = new Bitmap((int)(format.PageSetup.PaperWidth * 96), (int)(format.PageSetup.PaperHeight * 96)))
                            image.Save(page, ImageFormat.Png);
                    response.Add(new XElement("ExportPrintPreviewToImage"));
                }
            }
            finally
            {
                foreach (var message in Messages)
                    response.Add(new XElement("Message", new XAttribute("ID", message.ID), new XAttribute("Severity", message.Severity), new XAttribute("Category", message.Category), message.Text));
                XMLResponse = new XDocument(response).ToString();
            }
        }

        /// <summary>The document's first data-entry form: the stand-in's document with forms is a zip archive holding DataEntryForms.xml.</summary>
        private static XElement DataEntryForm(string document)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(document))
                {
                    var entry = archive.GetEntry("DataEntryForms.xml");
                    return entry == null ? null : XDocument.Load(entry.Open()).Descendants("DataEntryForm").FirstOrDefault();
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }
    }

    public class PrintLabelFormatTask : Task
    {
        public enum SaveAfterPrintConditions { Always, Never, ConfigurationOrDataSourceChanged }

        public enum SaveTypes { Save, SaveAs }

        public PrintLabelFormatTask(LabelFormat labelFormat)
        {
            LabelFormat = labelFormat;
        }

        public LabelFormat LabelFormat { get; private set; }

        public bool SaveAfterPrint { get; set; }

        public SaveAfterPrintConditions SaveAfterPrintCondition { get; set; }

        public SaveTypes SaveType { get; set; }

        public bool CloseFormatAfterCompletion { get; set; }

        protected override void OnRun()
        {
            LabelFormat.Print(Messages);
        }
    }

    /// <summary>Opens a document so that its properties can be read.</summary>
    public class GetLabelFormatTask : Task
    {
        public GetLabelFormatTask(string fileName) : this(fileName, null)
        {
        }

        public GetLabelFormatTask(string fileName, string password)
        {
            LabelFormat = new LabelFormat(fileName, password);
        }

        public LabelFormat LabelFormat { get; private set; }

        public bool CloseFormatAfterCompletion { get; set; }

        protected override void OnRun()
        {
            LabelFormat.Open();
        }
    }

    /// <summary>Base of the exports: writes a blank page of the document's size as an image file.</summary>
    public abstract class ExportTask : Task
    {
        protected ExportTask(string labelFormatFileName, string password)
        {
            LabelFormat = new LabelFormat(labelFormatFileName, password);
            ImageType = ImageType.PNG;
            Colors = ColorDepth.Colors24Bit;
            Resolution = new Resolution(96);
            OverwriteOptions = OverwriteOptions.Overwrite;
        }

        public LabelFormat LabelFormat { get; private set; }

        public ImageType ImageType { get; set; }

        public ColorDepth Colors { get; set; }

        public Resolution Resolution { get; set; }

        public OverwriteOptions OverwriteOptions { get; set; }

        public bool CloseFormatAfterCompletion { get; set; }

        protected void WriteImage(string fileName, Color background)
        {
            LabelFormat.Open();
            if (File.Exists(fileName) && OverwriteOptions == OverwriteOptions.DoNotOverwrite)
                throw new IOException(string.Format("The file {0} exists and is not overwritten.", fileName));
            LabelFormat.PageSetup.Units = Units.Inches;
            int width = Resolution.Width > 0 ? Resolution.Width : (int)Math.Round(LabelFormat.PageSetup.PaperWidth * Resolution.DPI);
            int height = Resolution.Height > 0 ? Resolution.Height : (int)Math.Round(LabelFormat.PageSetup.PaperHeight * Resolution.DPI);
            using (var image = new Bitmap(Math.Max(width, 1), Math.Max(height, 1)))
            {
                using (var graphics = Graphics.FromImage(image))
                    graphics.Clear(background);
                var directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
                Directory.CreateDirectory(directory);
                image.Save(fileName, ImageType == ImageType.BMP ? ImageFormat.Bmp : ImageType == ImageType.GIF ? ImageFormat.Gif
                    : ImageType == ImageType.JPEG ? ImageFormat.Jpeg : ImageType == ImageType.TIFF ? ImageFormat.Tiff : ImageFormat.Png);
            }
            Messages.Add(new Message(MessageSeverity.Information, "Export", string.Format("{0} was exported to {1}.", Path.GetFileName(LabelFormat.FileName), fileName)));
        }
    }

    public class ExportImageToFileTask : ExportTask
    {
        public ExportImageToFileTask(string labelFormatFileName, string fileName) : this(labelFormatFileName, null, fileName)
        {
        }

        public ExportImageToFileTask(string labelFormatFileName, string password, string fileName) : base(labelFormatFileName, password)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        protected override void OnRun()
        {
            WriteImage(FileName, Color.White);
        }
    }

    /// <summary>Exports the print preview: one image a page, named by the template with %PageNumber% replaced.</summary>
    public class ExportPrintPreviewToFileTask : ExportTask
    {
        public ExportPrintPreviewToFileTask(string labelFormatFileName, string directory, string fileNameTemplate) : this(labelFormatFileName, null, directory, fileNameTemplate)
        {
        }

        public ExportPrintPreviewToFileTask(string labelFormatFileName, string password, string directory, string fileNameTemplate) : base(labelFormatFileName, password)
        {
            Directory = directory;
            FileNameTemplate = fileNameTemplate;
        }

        public string Directory { get; private set; }

        public string FileNameTemplate { get; private set; }

        public string BackgroundColor { get; set; }

        public bool IncludeBorder { get; set; }

        public bool IncludeMargins { get; set; }

        public string PageRange { get; set; }

        public int NumberOfPreviews { get; private set; }

        protected override void OnRun()
        {
            var background = string.IsNullOrEmpty(BackgroundColor) ? Color.White : ColorTranslator.FromHtml(BackgroundColor);
            WriteImage(Path.Combine(Directory, FileNameTemplate.Replace("%PageNumber%", "1")), background);
            NumberOfPreviews = 1;
        }
    }
}
