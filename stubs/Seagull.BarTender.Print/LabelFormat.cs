// Stand-in for the label engine SDK's document model (Seagull.BarTender.Print): a label document opened from its
// file, with the print setup, page setup, named sub-strings, prompts and query prompts the callers set and query.
// The engine that renders a document is a host program that is not rebuilt: a document's layout keeps its defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Seagull.BarTender.Print.Attributes;

namespace Seagull.BarTender.Print
{
    public class LabelFormat
    {
        public LabelFormat(string fileName) : this(fileName, null)
        {
        }

        public LabelFormat(string fileName, string password)
        {
            FileName = fileName;
            PrintSetup = new PrintSetup();
            PageSetup = new PageSetup();
            PasswordProtections = new PasswordProtections();
            SubStrings = new SubStrings();
            Prompts = new Prompts();
            DatabaseConnections = new DatabaseConnections();
        }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public string FileName { get; private set; }

        [DocumentFormatProperty(PropertyType.Class)]
        public PrintSetup PrintSetup { get; private set; }

        [DocumentFormatProperty(PropertyType.Class)]
        public PageSetup PageSetup { get; private set; }

        [DocumentFormatProperty(PropertyType.Class)]
        public PasswordProtections PasswordProtections { get; private set; }

        [DocumentFormatProperty(PropertyType.Collection)]
        public SubStrings SubStrings { get; private set; }

        public Prompts Prompts { get; private set; }

        public DatabaseConnections DatabaseConnections { get; private set; }

        /// <summary>The folder print jobs are written to: BARTENDER_SPOOL, else BarTenderSpool in the temp folder.</summary>
        public static string SpoolFolder
        {
            get { return Environment.GetEnvironmentVariable("BARTENDER_SPOOL") ?? Path.Combine(Path.GetTempPath(), "BarTenderSpool"); }
        }

        /// <summary>Throws the engine's error for a document that can't be opened.</summary>
        internal void Open()
        {
            if (!File.Exists(FileName))
            {
                throw new PrintEngineException(PrintEngineExceptionErrorCode.FileNotFound, string.Format("The document {0} was not found.", FileName));
            }
        }

        /// <summary>
        /// Writes the print job into the spool folder under the printer's name: the document, the
        /// print setup and every named value, one per line.
        /// </summary>
        internal void Print(Messages messages)
        {
            Open();
            var printer = string.IsNullOrEmpty(PrintSetup.PrinterName) ? "Default" : PrintSetup.PrinterName;
            var folder = Path.Combine(SpoolFolder, string.Join("_", printer.Split(Path.GetInvalidFileNameChars())));
            Directory.CreateDirectory(folder);
            var job = new StringBuilder();
            job.AppendLine("Document=" + FileName);
            job.AppendLine("Printer=" + printer);
            job.AppendLine("JobName=" + PrintSetup.JobName);
            job.AppendLine("IdenticalCopiesOfLabel=" + PrintSetup.IdenticalCopiesOfLabel);
            job.AppendLine("NumberOfSerializedLabels=" + PrintSetup.NumberOfSerializedLabels);
            job.AppendLine("RecordRange=" + PrintSetup.RecordRange);
            job.AppendLine("StartingPosition=" + PrintSetup.StartingPosition);
            foreach (SubString subString in SubStrings)
                job.AppendLine("SubString." + subString.Name + "=" + subString.Value);
            foreach (var prompt in Prompts.Values)
                job.AppendLine("Prompt." + prompt.Key + "=" + prompt.Value);
            foreach (var prompt in DatabaseConnections.QueryPrompts.Values)
                job.AppendLine("QueryPrompt." + prompt.Key + "=" + prompt.Value);
            var jobFile = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".job");
            File.WriteAllText(jobFile, job.ToString());
            messages.Add(new Message(MessageSeverity.Information, "Print", string.Format("The print job for {0} was sent to the printer {1}.", Path.GetFileName(FileName), printer)));
        }
    }

    public class PrintSetup
    {
        public PrintSetup()
        {
            IdenticalCopiesOfLabel = 1;
            NumberOfSerializedLabels = 1;
            StartingPosition = 1;
            RecordRange = "1...";
        }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public string PrinterName { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public string JobName { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public int IdenticalCopiesOfLabel { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public int NumberOfSerializedLabels { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public bool SupportsIdenticalCopies { get { return true; } }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public bool SupportsSerializedLabels { get { return true; } }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public string RecordRange { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public bool ReloadTextDatabaseFields { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public int StartingPosition { get; set; }
    }

    /// <summary>The page of a document; sizes are kept in inches and given in the chosen units.</summary>
    public class PageSetup
    {
        private float _paperWidth = 4f, _paperHeight = 3f;

        public PageSetup()
        {
            LabelRows = 1;
            LabelColumns = 1;
            LabelShape = Shape.Rectangle;
        }

        [DocumentFormatProperty(PropertyType.Enum)]
        public Units Units { get; set; }

        [DocumentFormatProperty(PropertyType.Enum)]
        public Orientation Orientation { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public float PaperWidth { get { return FromInches(_paperWidth); } set { _paperWidth = ToInches(value); } }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public float PaperHeight { get { return FromInches(_paperHeight); } set { _paperHeight = ToInches(value); } }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public float MarginTop { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public float MarginBottom { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public float MarginLeft { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public float MarginRight { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public int LabelRows { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public int LabelColumns { get; set; }

        [DocumentFormatProperty(PropertyType.Enum)]
        public StartingCorners StartingCorner { get; set; }

        [DocumentFormatProperty(PropertyType.Enum)]
        public StartingPositionDirections StartingPositionDirection { get; set; }

        [DocumentFormatProperty(PropertyType.Enum)]
        public Shape LabelShape { get; set; }

        private float UnitsPerInch
        {
            get { return Units == Units.Centimeters ? 2.54f : Units == Units.Millimeters ? 25.4f : 1f; }
        }

        private float FromInches(float inches) { return inches * UnitsPerInch; }

        private float ToInches(float value) { return value / UnitsPerInch; }
    }

    public class PasswordProtections
    {
        [DocumentFormatProperty(PropertyType.Primitive)]
        public bool OpenDocument { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public bool Print { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public bool SaveDocument { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public bool ModifyPrintDialogOptions { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public string PasswordHint { get; set; }
    }

    public class SubString
    {
        [DocumentFormatProperty(PropertyType.Primitive)]
        public string Name { get; set; }

        [DocumentFormatProperty(PropertyType.Primitive)]
        public string Value { get; set; }

        [DocumentFormatProperty(PropertyType.Enum)]
        public SubstringType Type { get; set; }
    }

    public class SubStrings : IEnumerable
    {
        private readonly List<SubString> _items = new List<SubString>();

        public void SetSubString(string name, string value)
        {
            var item = _items.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            if (item == null)
                _items.Add(item = new SubString { Name = name });
            item.Value = value;
        }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class Prompts
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void SetPrompt(string name, string value) { Values[name] = value; }
    }

    public class DatabaseConnections
    {
        public DatabaseConnections() { QueryPrompts = new QueryPrompts(); }

        public QueryPrompts QueryPrompts { get; private set; }
    }

    public class QueryPrompts
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Sets a query prompt's value; the two last arguments are its value's lower and upper bounds of a range.</summary>
        public void SetQueryPrompt(string name, string value, string minimum, string maximum) { Values[name] = value; }
    }

    public class Message
    {
        public Message(MessageSeverity severity, string category, string text)
        {
            Severity = severity;
            Category = category;
            Text = text;
            ID = severity == MessageSeverity.Error ? 3900 : 3000;
        }

        public Message(string text, int id, MessageSeverity severity, string category)
        {
            Text = text;
            ID = id;
            Severity = severity;
            Category = category;
        }

        public string Category { get; private set; }

        public int ID { get; private set; }

        public MessageSeverity Severity { get; private set; }

        public string Text { get; private set; }

        public MessageSource Source { get; private set; }
    }

    public class Messages : IEnumerable<Message>
    {
        private readonly List<Message> _items = new List<Message>();

        public void Add(Message message) { lock (_items) _items.Add(message); }

        public int Count { get { lock (_items) return _items.Count; } }

        public Message this[int index] { get { lock (_items) return _items[index]; } }

        public IEnumerator<Message> GetEnumerator() { lock (_items) return _items.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PrintEngineException : Exception
    {
        public PrintEngineException(PrintEngineExceptionErrorCode errorId, string message) : base(message)
        {
            ErrorId = errorId;
        }

        public PrintEngineExceptionErrorCode ErrorId { get; private set; }
    }

    /// <summary>An export resolution: dots per inch, a width and height in pixels, or the printer's or screen's.</summary>
    public class Resolution
    {
        public Resolution(int dpi) { DPI = dpi; }

        public Resolution(int width, int height) { Width = width; Height = height; }

        public Resolution(ImageResolution imageResolution) { DPI = imageResolution == ImageResolution.Screen ? 96 : 203; }

        public int DPI { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }
}
