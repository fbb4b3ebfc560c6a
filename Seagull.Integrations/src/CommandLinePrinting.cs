using System.Collections.Generic;

namespace Seagull.Integrations
{
    /// <summary>
    /// The print settings of a label-designer command line (/P, /C, /PRN, /PRNFILE, /PRNMDL, /TRAY, ...).
    /// </summary>
    public class CommandLinePrinting
    {
        public CommandLinePrinting()
        {
            PrinterModel = new CommandLinePrinterModel();
            MediaHandling = new List<MediaHandlingOption>();
        }

        public bool Print { get; set; }
        public bool UseDatabase { get; set; }
        public bool UseDatabaseSet { get; set; }
        public bool ForceUseDatabase { get; set; }
        public bool UseNumberOfCopies { get; set; }
        public int NumberOfCopies { get; set; }
        public bool UseSerializedValue { get; set; }
        public int SerializedValue { get; set; }
        public string PrinterName { get; set; }
        public string PrinterFileName { get; set; }
        public CommandLinePrinterModel PrinterModel { get; set; }
        public string PrinterJobName { get; set; }
        public string Tray { get; set; }
        public List<MediaHandlingOption> MediaHandling { get; set; }
    }

    /// <summary>The printer model and port of /PRNMDL.</summary>
    public class CommandLinePrinterModel
    {
        public string ModelName { get; set; }
        public string Port { get; set; }
    }

    /// <summary>One /MEDIAHANDLING option: its name and value.</summary>
    public class MediaHandlingOption
    {
        public string Option { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The database settings of a label-designer command line (/D, /DBTEXTHEADER, /R, /UID, /PWD, /IDOC, /?prompt=...).
    /// </summary>
    public class CommandLineDatabaseConnection
    {
        public CommandLineDatabaseConnection()
        {
            QueryPrompts = new Dictionary<string, string>();
        }

        public string UID { get; set; }
        public string PWD { get; set; }
        public bool UseDatabaseFile { get; set; }
        public string DatabaseFile { get; set; }
        public string StartingRecord { get; set; }
        public string DbTextHeader { get; set; }
        public bool DeleteASCIIDataFile { get; set; }
        public string IDoc { get; set; }
        public bool DeleteIDoc { get; set; }
        public string ITD { get; set; }
        public Dictionary<string, string> QueryPrompts { get; set; }
    }
}
