/*
 * Turns a command line of slash-prefixed options into an XML script of print and format-setup
 * commands. Transform first rejects malformed text through IsValid. Parse then tokenizes the text
 * with GetParameters into an options object, and CreateBtXmlFromCommandLine walks that object,
 * writing Command elements whose Format, PrintSetup, MediaHandling, RecordSet and QueryPrompt
 * children come from the shared Write helpers. Record data for a text RecordSet comes either from
 * a data file read through the repository file API or from script content set on the instance,
 * where records follow a line that starts with %END%. Set the public properties before calling
 * Transform, because the writers read them while building the script.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Seagull.Framework.Extensions;
using Seagull.Integrations.Actions;
using Seagull.Integrations.Properties;
using Seagull.Repository;
using Seagull.Repository.Exceptions;
using Seagull.Repository.FileTargets;
using Seagull.Repository.Helpers;

namespace Seagull.Integrations
{
    /// <summary>
    /// Transforms Command Line parameters for use in Print, Format/Print or Print Engine Applications.
    /// </summary>
    public class BtCommandLineToBtXmlTransformer
    {
        /// <summary>
        /// Create a BtCommandLineToBtXmlTransformer object with default settings.
        /// </summary>
        public BtCommandLineToBtXmlTransformer()
        {
        }

        /// <summary>
        /// Supplies the repository settings passed to RepositoryFile.FromPath when the data file is
        /// read or deleted; when it is null, null settings are passed.
        /// </summary>
        public FileSystem FileSystem
        {
            get;
            set;
        }

        /// <summary>
        /// When true, embedded script content can stand in for the data file: it enables the
        /// RecordRange derived from that content and lets /D without a file name produce a text
        /// RecordSet.
        /// </summary>
        public bool CommandLineIsFromIntegrationScript
        {
            get;
            set;
        }

        /// <summary>
        /// Script text whose record lines follow a %END% marker line; it counts as having record
        /// data only when non-blank text follows that marker.
        /// </summary>
        public string IntegrationScriptDataFileContent
        {
            get;
            set;
        }

        /// <summary>
        /// Compared for exact equality with the /D file name; a match makes the RecordSet take its
        /// records from IntegrationScriptDataFileContent instead of reading the file.
        /// </summary>
        public string IntegrationScriptDataFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Each flag is written as a lower-case "true" or "false" attribute on every Print command
        /// and has no effect on FormatSetup commands.
        /// </summary>
        public bool ReturnPrintData { get; set; }
        public bool ReturnPrintSummary { get; set; }
        public bool ReturnLabelData { get; set; }
        public bool ReturnChecksum { get; set; }

        /// <summary>
        /// Throws on the first problem found and returns normally when the command line is
        /// acceptable. Besides the checks here, the Parse call raises FormatException for unknown
        /// option keys and for missing /C, /PRNMDL or /MediaHandling values, and int.Parse fails on
        /// a bad /C or numbered /S value.
        /// </summary>
        public static void IsValid(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                throw new ArgumentException(Resources.Msg_CommandLineTransform_EmptyCommandLine, commandLine);
            }

            // The three space checks reject a space on either side of any '=', as in "/F= label"
            // or "/C =2". GetParameters splits tokens on whitespace, so such a space would
            // separate the key from its value.
            Regex spaceBeforeEqualSign = new Regex(" = ");

            if (spaceBeforeEqualSign.IsMatch(commandLine))
            {
                throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_NoSpacesBetweenParams, commandLine, spaceBeforeEqualSign.Match(commandLine).Value));
            }

            spaceBeforeEqualSign = new Regex(" =");

            if (spaceBeforeEqualSign.IsMatch(commandLine))
            {
                throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_NoSpacesBetweenParams, commandLine, spaceBeforeEqualSign.Match(commandLine).Value));
            }

            spaceBeforeEqualSign = new Regex("= ");

            if (spaceBeforeEqualSign.IsMatch(commandLine))
            {
                throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_NoSpacesBetweenParams, commandLine, spaceBeforeEqualSign.Match(commandLine).Value));
            }

            // Finds a token with a second '=' before any space, slash, quote or semicolon, such as
            // "/F=a=b". Only MediaHandling tokens may do that, since their value is itself a list
            // of name=value pairs. A quoted value such as /F="a=b" does not match, because the
            // quote stops the pattern.
            Regex regex = new Regex("[^/ ]*=[^ /\";]*=");

            if (regex.IsMatch(commandLine))
            {
                foreach (Match match in regex.Matches(commandLine))
                {
                    if (!match.Value.StartsWith("MediaHandling", StringComparison.CurrentCultureIgnoreCase))
                    {
                        throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_NoSpacesBetweenParams, commandLine, match.Value));
                    }
                }
            }

            // A fresh instance lets the static check reach the instance Parse, and parsing here
            // surfaces the option errors thrown by Parse before any XML is written.
            BarTenderCommandLineOptions options = new BtCommandLineToBtXmlTransformer().Parse(commandLine);

            // With no /F documents, the line must name an active document. No /AF at all leaves
            // ActiveDocument null, a bare /AF leaves it empty, and a named /AF on its own passes.
            if (options.Documents.Documents.Count == 0)
            {
                if (options.Documents.ActiveDocument == null)
                {
                    throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_NoDocuments, commandLine));
                }

                if (options.Documents.ActiveDocument == string.Empty)
                {
                    throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_NoActiveDocumentProvided, commandLine));
                }
            }

            // Some action is required: either /P (or /PD) or a bare /S, which asks for a save. /S
            // with a number sets a serialized count and does not count as an action here.
            if (!options.Printing.Print)
            {
                if (!options.Documents.ForceSaveWithoutPrompt)
                {
                    throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_NoActionsDefined, commandLine));
                }
            }
        }

        /// <summary>
        /// Returns an empty string for blank input instead of throwing, unlike IsValid. The command
        /// line is parsed twice, once inside IsValid and again here, so the options used for the
        /// XML come from a fresh parse.
        /// </summary>
        public string Transform(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                return string.Empty;
            }

            IsValid(commandLine);

            BarTenderCommandLineOptions options = Parse(commandLine);
            return CreateBtXmlFromCommandLine(options);
        }

        private List<Parameter> GetParameters(string commandLine)
        {
            // The pattern has three alternatives: key="quoted value", so the value may hold
            // spaces; an unquoted run up to the next whitespace with any '=' inside; and a quoted
            // string with no '='. Leading slashes are trimmed from every token, so /PRN="My
            // Printer" /C=2 yields PRN="My Printer" and C=2.
            List<string> allParameters = Regex.Matches(commandLine, @"[^\s""]+=""[^""]*""|[^\s""]+=*[^\s]*|""[^""=]*""").Cast<Match>().Select(m => m.Value.TrimStart('/')).ToList();
            List<Parameter> parameters = new List<Parameter>();

            foreach (string parameter in allParameters)
            {
                // Any token containing the executable name literal is dropped, so a command line
                // that starts with the program path parses the same as one without it.
                if (parameter.Contains("BarTender.exe"))
                {
                    continue;
                }

                if (parameter.Contains('='))
                {
                    // Splitting at the first '=' only keeps later '=' signs in the value:
                    // MediaHandling=Action=Cut gives key MediaHandling and value Action=Cut.
                    // Surrounding quotes are then trimmed from both halves, and "F=" yields an
                    // empty value, not null.
                    var key = parameter.Split(new[] { '=' }, 2);
                    string leftHalf = key[0].TrimStart('\"');
                    string k = leftHalf.TrimEnd('\"');
                    string rightHalf = key[1].TrimStart('\"');
                    string v = rightHalf.TrimEnd('\"');
                    parameters.Add(new Parameter() { Key = k, Value = v });
                }
                else
                {
                    // A token without '=' is a switch whose Value stays null, which Parse uses to
                    // tell "/AF" or "/C" with no value from one with an empty value.
                    parameters.Add(new Parameter() { Key = parameter });
                }
            }

            return parameters;
        }

        /// <summary>
        /// Option keys are matched case-insensitively through ToUpper. Scalar options take the last
        /// value given, while /F and /FA append in order, and that order decides which documents
        /// are printed or only set up. Any key not listed throws FormatException naming the key.
        /// </summary>
        private BarTenderCommandLineOptions Parse(string commandLine)
        {
            BarTenderCommandLineOptions options = new BarTenderCommandLineOptions();

            options.CommandLine = commandLine;

            foreach (Parameter param in GetParameters(commandLine))
            {
                // A key starting with '?' is a query prompt: "/?Customer=42" stores prompt
                // Customer with value 42. Prompts are handled before the switch, so they never
                // reach the unknown-key case.
                if (param.Key.StartsWith("?"))
                {
                    options.DatabaseConnection.QueryPrompts.Add(param.Key.Substring(1), param.Value);
                    continue;
                }

                switch (param.Key.ToUpper())
                {
                    case "F":
                    case "FA":
                        options.Documents.Documents.Add(param.Value);
                        break;
                    case "AF":
                        // Both a bare /AF and "/AF=" leave ActiveDocument empty.
                        // CreateBtXmlFromCommandLine reads empty as "print the last /F document"
                        // and null (no /AF) as "print them all".
                        if (param.Value == null)
                        {
                            options.Documents.ActiveDocument = string.Empty;
                        }
                        else
                        {
                            options.Documents.ActiveDocument = param.Value;
                        }
                        break;
                    case "CLOSE":
                        options.Documents.CloseAllDocuments = true;
                        break;
                    case "S":
                        // /S has two meanings: without a value it forces a save, and with one it
                        // sets the serialized label count. A non-numeric value makes int.Parse
                        // throw.
                        if (string.IsNullOrWhiteSpace(param.Value))
                        {
                            options.Documents.ForceSaveWithoutPrompt = true;
                        }
                        else
                        {
                            options.Printing.UseSerializedValue = true;
                            options.Printing.SerializedValue = int.Parse(param.Value);
                        }
                        break;
                    case "P":
                    case "PD":
                        options.Printing.Print = true;
                        break;
                    case "QP":
                    case "QPD":
                        // UseDatabaseSet records that /QP was seen, so the PrintSetup can write
                        // UseDatabase false; /FP takes precedence when both appear.
                        options.Printing.UseDatabase = false;
                        options.Printing.UseDatabaseSet = true;
                        break;
                    case "FP":
                    case "FPD":
                        options.Printing.ForceUseDatabase = true;
                        break;
                    case "C":
                        if (param.Value == null)
                        {
                            throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_NoCopiesProvided, commandLine));
                        }

                        // Any integer int.Parse accepts is kept, including zero or a negative
                        // count, and a non-numeric value throws.
                        options.Printing.UseNumberOfCopies = true;
                        options.Printing.NumberOfCopies = int.Parse(param.Value);
                        break;
                    case "PRN":
                        options.Printing.PrinterName = param.Value;
                        break;
                    case "PRNFILE":
                        options.Printing.PrinterFileName = param.Value;
                        break;
                    case "PRNMDL":
                        if (param.Value == null)
                        {
                            throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_NoPrinterModelInfo, commandLine));
                        }

                        // Only a value with a comma is used, split at the first comma:
                        // "/PRNMDL=Model1,LPT1" gives model Model1 and port LPT1. A value without
                        // a comma is ignored.
                        if (param.Value.Contains(','))
                        {
                            string[] tempValues = param.Value.Split(new char[] { ',' }, 2);
                            options.Printing.PrinterModel.ModelName = tempValues[0];
                            if (tempValues.Length == 2)
                            {
                                options.Printing.PrinterModel.Port = tempValues[1];
                            }
                        }

                        break;
                    case "PRINTJOBNAME":
                        options.Printing.PrinterJobName = param.Value;
                        break;
                    case "TRAY":
                        options.Printing.Tray = param.Value;
                        break;
                    case "MEDIAHANDLING":
                        if (param.Value == null)
                        {
                            throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_NoMediaOptions, commandLine));
                        }

                        // Each ';'-separated item must be exactly one name=value pair, so
                        // "Action=Cut;Bad;A=B=C" keeps only Action=Cut and drops the rest without
                        // error. Names and values are checked later, when the MediaHandling
                        // element is written.
                        foreach (string opt in param.Value.Split(';'))
                        {
                            string[] optValue = opt.Split(new char[] { '=' });
                            if (optValue.Length == 2)
                            {
                                options.Printing.MediaHandling.Add(new MediaHandlingOption() { Option = optValue[0], Value = optValue[1] });
                            }
                        }
                        break;
                    case "UID":
                        options.DatabaseConnection.UID = param.Value;
                        break;
                    case "PWD":
                        options.DatabaseConnection.PWD = param.Value;
                        break;
                    case "D":
                        // /D marks that a data file is used even when no name follows. A bare /D
                        // leaves DatabaseFile null, which WriteRecordSetElement reads as "take the
                        // records from the script content".
                        options.DatabaseConnection.UseDatabaseFile = true;
                        options.DatabaseConnection.DatabaseFile = param.Value;
                        break;
                    case "R":
                        // Kept as text here; it is parsed as an integer only when /DbTextHeader is
                        // also given.
                        options.DatabaseConnection.StartingRecord = param.Value;
                        break;
                    case "DBTEXTHEADER":
                        options.DatabaseConnection.DbTextHeader = param.Value;
                        break;
                    case "DD":
                        // Only sets a flag; the file is deleted later, while the RecordSet is
                        // written.
                        options.DatabaseConnection.DeleteASCIIDataFile = true;
                        break;
                    case "IDOC":
                        // An IDoc name makes WriteRecordSetElement write a btSAPIDoc set, and it
                        // also adds a RecordSet to FormatSetup commands.
                        options.DatabaseConnection.IDoc = param.Value;
                        break;
                    case "DIDOC":
                        options.DatabaseConnection.DeleteIDoc = true;
                        break;
                    case "ITD":
                        options.DatabaseConnection.ITD = param.Value;
                        break;
                    default:
                        throw new FormatException(string.Format(Resources.Msg_CommandLineTranform_InvalidParameter, commandLine, param.Key));
                }
            }

            return options;
        }

        /// <summary>
        /// Builds the script in a StringBuilder, indented and without an XML declaration. Unless /P
        /// or /PD was given, only the empty XMLScript root is written, so a save-only command line
        /// produces no commands.
        /// </summary>
        private string CreateBtXmlFromCommandLine(BarTenderCommandLineOptions options)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("XMLScript");
                writer.WriteAttributeString("Version", "2.0");

                if (options.Printing.Print)
                {
                    // With no /AF, each /F document gets one Print command, in order.
                    if (options.Documents.ActiveDocument == null)
                    {
                        // With /DD the data file is deleted only while the last document is printed.
                        bool deleteDataFile = options.DatabaseConnection.DeleteASCIIDataFile;
                        // With three documents and /DD the flag reads false, false, then true for
                        // the third, and it is put back afterwards so the options keep their
                        // parsed value.
                        int printed = 0;
                        foreach (string document in options.Documents.Documents)
                        {
                            printed++;
                            options.DatabaseConnection.DeleteASCIIDataFile = deleteDataFile && printed == options.Documents.Documents.Count;
                            WriteCommandPrint(writer, options, document);
                        }
                        options.DatabaseConnection.DeleteASCIIDataFile = deleteDataFile;
                    }
                    else if (options.Documents.ActiveDocument == string.Empty)
                    {
                        // With a bare /AF, every document but the last gets a FormatSetup command
                        // and the last one is printed: /F=a /F=b /F=c /AF gives FormatSetup a,
                        // FormatSetup b, Print c.
                        for (int i = 0; i < options.Documents.Documents.Count; i++)
                        {
                            if (i == options.Documents.Documents.Count - 1)
                            {
                                WriteCommandPrint(writer, options, options.Documents.Documents[i]);
                            }
                            else
                            {
                                WriteCommandFormatSetup(writer, options, options.Documents.Documents[i]);
                            }
                        }
                    }
                    else
                    {
                        // With a named /AF, the active document is printed first, then each /F
                        // document gets a FormatSetup, even one with the same name as the active
                        // document.
                        WriteCommandPrint(writer, options, options.Documents.ActiveDocument);
                        foreach (string document in options.Documents.Documents)
                        {
                            WriteCommandFormatSetup(writer, options, document);
                        }
                    }
                }

                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Child elements are written in a fixed order: Format, PrintSetup, MediaHandling,
        /// RecordSet, then QueryPrompt elements. The helpers after Format write nothing when their
        /// options are absent, and JobName is written only when it is set.
        /// </summary>
        private void WriteCommandPrint(XmlWriter writer, BarTenderCommandLineOptions options, string documentName)
        {
            writer.WriteStartElement("Command");
            writer.WriteStartElement("Print");

            if (!string.IsNullOrEmpty(options.Printing.PrinterJobName))
            {
                writer.WriteAttributeString("JobName", options.Printing.PrinterJobName);
            }
            writer.WriteAttributeString("ReturnPrintData", this.ReturnPrintData.ToString().ToLower());
            writer.WriteAttributeString("ReturnSummary", this.ReturnPrintSummary.ToString().ToLower());
            writer.WriteAttributeString("ReturnLabelData", this.ReturnLabelData.ToString().ToLower());
            writer.WriteAttributeString("ReturnChecksum", this.ReturnChecksum.ToString().ToLower());

            WriteFormatElement(writer, options, documentName);
            WritePrintSetupElement(writer, options);
            WriteMediaHandlingOptionsElement(writer, options);
            WriteRecordSetElement(writer, options);
            WriteQueryPromptElements(writer, options);

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Matches the Print command except that it has no job or return attributes, and it writes
        /// a RecordSet only for an IDoc, so a text data file is not read or deleted for documents
        /// that are only set up.
        /// </summary>
        private void WriteCommandFormatSetup(XmlWriter writer, BarTenderCommandLineOptions options, string documentName)
        {
            writer.WriteStartElement("Command");
            writer.WriteStartElement("FormatSetup");

            WriteFormatElement(writer, options, documentName);
            WritePrintSetupElement(writer, options);
            WriteMediaHandlingOptionsElement(writer, options);
            if (!string.IsNullOrWhiteSpace(options.DatabaseConnection.IDoc))
            {
                WriteRecordSetElement(writer, options);
            }
            WriteQueryPromptElements(writer, options);

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Formats the integer and defers to the string overload.
        /// </summary>
        private void WriteElement(string elementName, int value, XmlWriter writer)
        {
            WriteElement(elementName, value.ToString(), writer);
        }

        /// <summary>
        /// Blank values produce no element, so callers can pass unset options straight through.
        /// </summary>
        private void WriteElement(string elementName, string value, XmlWriter writer)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                writer.WriteStartElement(elementName);
                writer.WriteString(value);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The save and close flags come from /S and /Close and are repeated on every Format
        /// element. The element text is MappedDriveResolver.ResolveToUNC applied to the document
        /// name.
        /// </summary>
        private void WriteFormatElement(XmlWriter writer, BarTenderCommandLineOptions options, string documentName)
        {
            writer.WriteStartElement("Format");
            writer.WriteAttributeString("SaveAtEndOfJob", options.Documents.ForceSaveWithoutPrompt.ToString().ToLower());
            writer.WriteAttributeString("CloseAtEndOfJob", options.Documents.CloseAllDocuments.ToString().ToLower());
            writer.WriteString(MappedDriveResolver.ResolveToUNC(documentName));
            writer.WriteEndElement();
        }

        private void WritePrintSetupElement(XmlWriter writer, BarTenderCommandLineOptions options)
        {
            CommandLinePrinting printing = options.Printing;

            // The PrintSetup element is opened only when one of these options is present.
            if (printing.ForceUseDatabase ||
                printing.UseDatabaseSet ||
                printing.UseNumberOfCopies ||
                printing.UseSerializedValue ||
                !string.IsNullOrWhiteSpace(options.DatabaseConnection.StartingRecord) ||
                !string.IsNullOrWhiteSpace(printing.PrinterName) ||
                !string.IsNullOrWhiteSpace(printing.Tray) ||
                printing.PrinterModel != null)
            {
                writer.WriteStartElement("PrintSetup");

                // /FP forces UseDatabase to true; otherwise /QP writes the parsed UseDatabase
                // value, and with neither option no UseDatabase element appears.
                if (options.Printing.ForceUseDatabase)
                {
                    WriteElement("UseDatabase", "true", writer);
                }
                else if (options.Printing.UseDatabaseSet)
                {
                    WriteElement("UseDatabase", options.Printing.UseDatabase.ToString().ToLower(), writer);
                }

                if (options.Printing.UseNumberOfCopies)
                {
                    WriteElement("IdenticalCopiesOfLabel", options.Printing.NumberOfCopies.ToString(), writer);
                }

                if (options.Printing.UseSerializedValue)
                {
                    WriteElement("NumberSerializedLabels", options.Printing.SerializedValue.ToString(), writer);
                }

                // With /DbTextHeader=H the data written to TextData starts at line H, so starting
                // record R is renumbered to R - H + 1: R=5 and H=3 give "3...". Without /R the
                // position is 0, and the result, like any value below 1, is clamped to 1.
                if (HasDbTextHeaderCommandLineOption(options))
                {
                    int dbTextHeaderPos = GetDbTextHeaderPosition(options);
                    int startingRecordPos = GetStartingRecordPosition(options);
                    int recordStart = startingRecordPos - dbTextHeaderPos + 1;
                    if (recordStart <= 0)
                    {
                        recordStart = 1;
                    }
                    WriteElement("RecordRange", recordStart.ToString() + "...", writer); // x...
                }
                else if (HasStartingRecordCommandLineOption(options))
                {
                    // /R is copied as written, without being checked as a number.
                    WriteElement("RecordRange", options.DatabaseConnection.StartingRecord + "...", writer); // R=x, x...
                }
                else if (CommandLineIsFromIntegrationScript &&
                         string.IsNullOrWhiteSpace(options.DatabaseConnection.StartingRecord))
                {
                    bool hasDB = !string.IsNullOrWhiteSpace(options.DatabaseConnection.DatabaseFile);
                    bool useIntegrationScriptData = options.DatabaseConnection.UseDatabaseFile && !hasDB;
                    bool hasILNS = !string.IsNullOrWhiteSpace(IntegrationScriptDataFileName);
                    bool isDataILNS = CommandLineIsFromIntegrationScript && hasILNS && IntegrationScriptDataFileName == options.DatabaseConnection.DatabaseFile;
                    bool hasDataFileContent = HasItegrationScriptRecordData(IntegrationScriptDataFileContent);
                    if (hasDataFileContent)
                    {
                        if (isDataILNS || useIntegrationScriptData)
                        {
                            int offset = FindRecordDataOffset(IntegrationScriptDataFileContent);
                            if (offset >= 0)
                            {
                                WriteElement("RecordRange", (offset + 2).ToString() + "...", writer);
                            }
                        }
                    }
                }

                // Printer, PrinterModel, PrinterPort and Tray follow the record range, and each is
                // omitted when blank.
                WriteElement("Printer", options.Printing.PrinterName, writer);

                if (options.Printing.PrinterModel != null)
                {
                    WriteElement("PrinterModel", options.Printing.PrinterModel.ModelName, writer);
                    WriteElement("PrinterPort", options.Printing.PrinterModel.Port, writer);
                }

                WriteElement("Tray", options.Printing.Tray, writer);

                writer.WriteEndElement();
            }
        }

        private void WriteMediaHandlingOptionsElement(XmlWriter writer, BarTenderCommandLineOptions options)
        {
            if (options.Printing.MediaHandling.Count > 0)
            {
                writer.WriteStartElement("MediaHandling");

                foreach (MediaHandlingOption option in options.Printing.MediaHandling)
                {
                    // Enum.Parse ignores case and throws ArgumentException for a name the enum
                    // lacks, so a bad Action, Occurrence or DataItemType value fails the whole
                    // transform. The written text comes from ToUserString, not from the parsed
                    // name.
                    switch (option.Option.ToUpper())
                    {
                        case "ACTION":
                            writer.WriteStartElement("Action");
                            MediaHandlingAction action = (MediaHandlingAction)Enum.Parse(typeof(MediaHandlingAction), option.Value, true);
                            writer.WriteString(action.ToUserString());
                            writer.WriteEndElement();
                            break;
                        case "OCCURRENCE":
                            writer.WriteStartElement("Occurrence");
                            MediaHandlingOccurrence occurrence = (MediaHandlingOccurrence)Enum.Parse(typeof(MediaHandlingOccurrence), option.Value, true);
                            writer.WriteString(occurrence.ToUserString());
                            writer.WriteEndElement();
                            break;
                        case "DATAITEMTYPE":
                            writer.WriteStartElement("DataItemType");
                            MediaHandlingItemType itemType = (MediaHandlingItemType)Enum.Parse(typeof(MediaHandlingItemType), option.Value, true);
                            writer.WriteString(itemType.ToUserString());
                            writer.WriteEndElement();
                            break;
                        default:
                            // Any other option name becomes an element name as given, in the order
                            // the options appeared.
                            writer.WriteStartElement(option.Option);
                            writer.WriteString(option.Value);
                            writer.WriteEndElement();
                            break;
                    }
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// A prompt with a blank value still gets a QueryPrompt element, carrying only its Name
        /// attribute, because WriteElement skips the Value child.
        /// </summary>
        private void WriteQueryPromptElements(XmlWriter writer, BarTenderCommandLineOptions options)
        {
            if (options.DatabaseConnection.QueryPrompts.Count > 0)
            {
                foreach (KeyValuePair<string, string> v in options.DatabaseConnection.QueryPrompts)
                {
                    writer.WriteStartElement("QueryPrompt");
                    writer.WriteAttributeString("Name", v.Key);
                    WriteElement("Value", v.Value, writer);
                    writer.WriteEndElement();
                }
            }
        }

        private void WriteRecordSetElement(XmlWriter writer, BarTenderCommandLineOptions options)
        {
            bool hasIDoc = !string.IsNullOrWhiteSpace(options.DatabaseConnection.IDoc);
            bool hasDB = !string.IsNullOrWhiteSpace(options.DatabaseConnection.DatabaseFile);
            bool useIntegrationScriptData = options.DatabaseConnection.UseDatabaseFile && !hasDB;
            bool hasILNS = !string.IsNullOrWhiteSpace(IntegrationScriptDataFileName);
            bool isDataILNS = CommandLineIsFromIntegrationScript && hasILNS && IntegrationScriptDataFileName == options.DatabaseConnection.DatabaseFile;
            bool hasDataFileContent = HasItegrationScriptRecordData(IntegrationScriptDataFileContent);

            // A RecordSet is written for an IDoc, for a named data file, or for a bare /D from an
            // integration script. An IDoc takes precedence and makes a btSAPIDoc set; otherwise a
            // btTextFile set carries the records as CDATA in TextData. UserId and Password follow
            // in either case when given.
            bool addRecordSet = hasIDoc || hasDB || (CommandLineIsFromIntegrationScript && useIntegrationScriptData);
            if (addRecordSet)
            {
                writer.WriteStartElement("RecordSet");

                if (hasIDoc)
                {
                    writer.WriteAttributeString("Type", "btSAPIDoc");
                    WriteElement("FileName", options.DatabaseConnection.IDoc, writer);
                }
                else
                {
                    writer.WriteAttributeString("Type", "btTextFile");
                    // When a header line is requested, the first data line written carries the
                    // field names.
                    if (HasDbTextHeaderCommandLineOption(options))
                    {
                        writer.WriteStartElement("UseFieldNamesFromFirstRecord");
                        writer.WriteString("true");
                        writer.WriteEndElement();
                    }
                    writer.WriteStartElement("TextData");

                    // A bare /D uses the script content. A named /D reads the file, unless that
                    // name equals IntegrationScriptDataFileName; then the script content is used
                    // and, with /DD, the named file is deleted without being read. Without script
                    // record data, the named file is read, and a bare /D then fails with the
                    // not-specified exception.
                    if (CommandLineIsFromIntegrationScript && hasDataFileContent)
                    {
                        if (useIntegrationScriptData)
                        {
                            // Use the data from the printer file and starting record
                            bool skipToRecordData = HasDbTextHeaderCommandLineOption(options);
                            WriteIntegrationScriptRecordData(writer, IntegrationScriptDataFileContent, skipToRecordData);
                        }
                        else if (!hasILNS && hasDB)
                        {
                            // Use the data from the specified database or data file and starting record
                            WriteDataRecordSet(writer, options);
                        }
                        else if (!isDataILNS)
                        {
                            // Reached when a script data file name is set but differs from the /D
                            // name.
                            WriteDataRecordSet(writer, options);
                        }
                        else
                        {
                            // Use the data from the specified embedded printer file and starting record
                            bool skipToRecordData = HasDbTextHeaderCommandLineOption(options);
                            WriteIntegrationScriptRecordData(writer, IntegrationScriptDataFileContent, skipToRecordData);
                            if (hasDB)
                            {
                                if (options.DatabaseConnection.DeleteASCIIDataFile)
                                {
                                    DeleteDataFile(options);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Use the data from the specified database or data file and starting record
                        WriteDataRecordSet(writer, options);
                    }
                    writer.WriteEndElement();
                }
                // From /UID and /PWD, each omitted when blank.
                WriteElement("UserId", options.DatabaseConnection.UID, writer);
                WriteElement("Password", options.DatabaseConnection.PWD, writer);

                writer.WriteEndElement();
            }
        }

        private void WriteIntegrationScriptRecordData(XmlWriter writer, string integrationScriptDataFileContent, bool skipToRecordData)
        {
            using (StringReader srData = new StringReader(integrationScriptDataFileContent))
            {
                if (skipToRecordData)
                {
                    int offset = FindRecordDataOffset(integrationScriptDataFileContent);
                    while (offset >= 0)
                    {
                        srData.ReadLine();
                        offset--;
                    }
                }

                // CRLF and LF line ends both become CR, so a CR stays between records. Blank
                // content writes no CDATA and leaves TextData empty.
                string recordData = srData.ReadToEnd().Replace("\r\n", "\r").Replace("\n", "\r");
                if (!string.IsNullOrWhiteSpace(recordData))
                {
                    writer.WriteCData(recordData);
                }
            }
        }

        private void WriteDataRecordSet(XmlWriter writer, BarTenderCommandLineOptions options)
        {
            RepositorySettings settings = null;
            if (this.FileSystem != null)
            {
                settings = this.FileSystem.Settings;
            }

            RepositoryFile file = null;
            if (options.DatabaseConnection.DatabaseFile != null)
            {
                file = RepositoryFile.FromPath(options.DatabaseConnection.DatabaseFile, settings);
            }

            if (file != null && file.Exists())
            {
                MemoryStream ms = new MemoryStream(file.ReadAllBytes());
                // The whole file is loaded into a MemoryStream and decoded by StreamReader, which
                // defaults to UTF-8 and honours a byte-order mark.
                using (StreamReader sr = new StreamReader(ms))
                {
                    // /DbTextHeader=H skips H - 1 lines so the written data begins at line H: H=3
                    // skips two lines, while no header, or H of 1, skips nothing.
                    int startPosition = 0;
                    if (HasDbTextHeaderCommandLineOption(options))
                    {
                        startPosition = GetDbTextHeaderPosition(options);
                    }
                    startPosition--;
                    while (startPosition > 0)
                    {
                        sr.ReadLine();
                        startPosition--;
                    }

                    // CRLF and LF line ends both become CR, so a CR stays between records.
                    string data = sr.ReadToEnd().Replace("\r\n", "\r").Replace("\n", "\r");
                    Byte[] binaryData = Encoding.UTF8.GetBytes(data);
                    // Zero bytes are stripped before the text goes into CDATA, because NUL is not
                    // a legal XML 1.0 character. The text is encoded as UTF-8, where a zero byte
                    // only stands for NUL, and then re-encoded into the writer's encoding.
                    Byte[] convertedEncoding = Encoding.Convert(Encoding.UTF8, writer.Settings.Encoding, RemoveNullBytes(binaryData));
                    string resultString = writer.Settings.Encoding.GetString(convertedEncoding);
                    writer.WriteCData(resultString);
                }

                // /DD deletes the data file only after its content has been written into the
                // script.
                if (options.DatabaseConnection.DeleteASCIIDataFile)
                {
                    file.Delete();
                }
            }
            else
            {
                // A missing /D name and a named file that does not exist produce different
                // messages, both as RepositoryFileNotFoundException.
                if (options.DatabaseConnection.DatabaseFile == null)
                {
                    throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_CommandLineTransform_DatabaseFileNotSpecified, options.CommandLine));
                }

                throw new RepositoryFileNotFoundException(string.Format(Resources.Msg_CommandLineTransform_NoASCIIDatabaseFound, options.CommandLine, options.DatabaseConnection.DatabaseFile));
            }
        }

        private void DeleteDataFile(BarTenderCommandLineOptions options)
        {
            // Reached when records come from script content that matches the /D name, so the file
            // is removed without being read; a file that does not exist is ignored.
            if (!options.DatabaseConnection.DeleteASCIIDataFile)
            {
                return;
            }

            RepositorySettings settings = null;
            if (this.FileSystem != null)
            {
                settings = this.FileSystem.Settings;
            }

            RepositoryFile file = null;
            if (options.DatabaseConnection.DatabaseFile != null)
            {
                file = RepositoryFile.FromPath(options.DatabaseConnection.DatabaseFile, settings);
            }

            if (file != null && file.Exists())
            {
                file.Delete();
            }
        }

        private bool HasItegrationScriptRecordData(string integrationScriptDataFileContent)
        {
            if (string.IsNullOrWhiteSpace(this.IntegrationScriptDataFileContent))
            {
                return false;
            }

            // Record data exists only when non-blank text remains after skipping through the %END%
            // line. Content with no marker line returns false, because the offset then equals the
            // line count and every line is skipped.
            using (StringReader srData = new StringReader(integrationScriptDataFileContent))
            {
                int offset = FindRecordDataOffset(integrationScriptDataFileContent);
                while (offset >= 0)
                {
                    srData.ReadLine();
                    offset--;
                }

                string recordData = srData.ReadToEnd();
                return !string.IsNullOrWhiteSpace(recordData);
            }
        }


        byte[] RemoveNullBytes(byte[] src)
        {
            // Two passes: the first copies non-zero bytes into a scratch array, and the second
            // trims the result to the count kept, so {65, 0, 66} becomes {65, 66}.
            int end = 0;
            Byte[] dest = new Byte[src.Length];
            int i;
            for (i = 0; i < src.Length; i++)
            {
                if (src[i] != '\0')
                {
                    dest[end] = src[i];
                    end++;
                }
            }
            Byte[] result = new Byte[end];
            for (i = 0; i < end; i++)
            {
                result[i] = dest[i];
            }
            return result;
        }

        private int FindRecordDataOffset(string script)
        {
            // +1 is because the char is found at zero not one, if script format not valid then using data file directly does not work.
            int startingPosition = -1;
            // For a marker on the fourth line, startingPosition counts the three lines before it
            // up to 2, and the final increment gives 3, the marker's zero-based index; callers
            // then skip offset + 1 lines to land on the first record. Without a marker, the line
            // count is returned, so skipping consumes the whole text.
            using (StringReader sr = new StringReader(script))
            {
                string currentLine;
                while ((currentLine = sr.ReadLine()) != null)
                {
                    if (IsLinePercentEnd(currentLine))
                    {
                        break;
                    }
                    startingPosition++;
                }
            }
            if (startingPosition != -1)
            {
                startingPosition++;
            }
            return startingPosition;
        }

        bool IsLinePercentEnd(string line)
        {
            // Trims the line, requires a leading '%', and compares the text up to the next '%', in
            // upper case, with %END%. So "  %end% rest" matches, while "%ENDX%" or a line with a
            // single '%' does not.
            line = line.Trim();

            if (string.IsNullOrEmpty(line))
            {
                return false;
            }
            if (line[0] != '%')
            {
                return false;
            }

            int offset;
            string dataFileLocation = string.Empty;
            try
            {
                offset = line.IndexOf('%', 1);
                dataFileLocation = line.Substring(0, offset + 1).ToUpper();
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
            if (dataFileLocation == "%END%")
            {
                return true;
            }

            return false;
        }

        private bool HasDbTextHeaderCommandLineOption(BarTenderCommandLineOptions options)
        {
            // The option counts as given only when its value is non-blank; a bare switch, whose
            // value is null, does not.
            return !string.IsNullOrWhiteSpace(options.DatabaseConnection.DbTextHeader);
        }

        /// <summary>
        /// Returns the offset for where the first row of data starts ignoring
        /// a header row.  Zero is returned if no header option was given.
        /// </summary>
        private int GetDbTextHeaderPosition(BarTenderCommandLineOptions options)
        {
            if (!HasDbTextHeaderCommandLineOption(options))
            {
                return 0;
            }

            int result = 0;
            // Any parse failure, including overflow, is rethrown as FormatException carrying the
            // command line and e.FlattenMessage().
            try
            {
                result = Int32.Parse(options.DatabaseConnection.DbTextHeader); // offset, 1-based where data starts
            }
            catch (Exception e)
            {
                throw new FormatException(string.Format(Resources.Msg_CommandLineTransform_InvalidDbTextHeaderParameter, options.CommandLine, e.FlattenMessage()));
            }

            return result;
        }

        private bool HasStartingRecordCommandLineOption(BarTenderCommandLineOptions options)
        {
            return !string.IsNullOrWhiteSpace(options.DatabaseConnection.StartingRecord);
        }

        /// <summary>
        /// Returns the record offset for the record, where the record the user wants to start printing at.
        /// 1-based records including the header row if one is specified.
        /// </summary>
        private int GetStartingRecordPosition(BarTenderCommandLineOptions options)
        {
            if (!HasStartingRecordCommandLineOption(options))
            {
                return 0;
            }

            int result = 0;
            // Same pattern as the header position: a non-numeric /R throws FormatException here,
            // but only on the /DbTextHeader path, since elsewhere /R is copied as text.
            try
            {
                result = Int32.Parse(options.DatabaseConnection.StartingRecord);
            }
            catch (Exception e)
            {
                throw new FormatException(string.Format(Resources.Msg_PrintAction_InvalidStartingPosition, options.CommandLine, e.FlattenMessage()));
            }

            return result;
        }
    }
}
