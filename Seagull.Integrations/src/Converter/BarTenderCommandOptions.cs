/*
 * Turns a BarTender command handler's XML settings into a command-line switch string. The object
 * wraps either a BarTenderCommandHandler node or only its Properties node, and its read-only
 * properties pull typed values from that XML on every access. Reading CommandLine clears the
 * shared StringBuilder and runs the Format helpers in a fixed order: format, printer, print,
 * database, IDoc, security, general. Each helper checks its settings and appends switches through
 * AppendParameterAndValue and AppendSwitch, which both use AppendSpaceIfNotEmpty to create the
 * builder lazily and separate entries with spaces.
 */
using System.Text;
using System;
using Seagull.Framework.XML;
using System.Text.RegularExpressions;

namespace Seagull.Integrations.Converter
{
public class BarTenderCommandOptions
{
    #region Command Line Switches - Format

    /// <summary>
    /// Switch names are written after a slash. Some letters repeat across groups, such as "D" for
    /// the print dialog and the data file, or "S" for saving formats and serialized copies. They
    /// are told apart by form: print letters are packed into one combined switch like /PD, bare
    /// switches stand alone, and the others carry =value.
    /// </summary>
    private const string _FormatCmd = "F";
    private const string _FormatActiveCmd = "AF";
    private const string _FormatAskSaveCmd = "A";
    private const string _FormatFieldCmd = "FormatFieldName";

    #endregion
    #region Command Line Switches Printer

    private const string _PrinterNameCmd = "PRN";

    #endregion
    #region Command Line Switches - Print

    private const string _SaveFormats = "S";
    private const string _CloseFormats = "Close";
    private const string _PrintCmd = "P";
    private const string _ShowDlgCmd = "D";
    private const string _UseDatabaseCmd = "Q";
    private const string _PrintFieldNameCmd = "PrinterFieldName";
    private const string _StartRecNumCmd = "R";
    private const string _CopiesCmd = "C";
    private const string _SerializedCmd = "S";

    #endregion
    #region Command Line Switches - Data File Name

    private const string _DataFileNameCmd = "D";
    private const string _FirstRecNamesCmd = "FirstRecordFieldNames";
    private const string _DeleteDataFileCmd = "DD";
    private const string _UserIDCmd = "UID";
    private const string _UserPasswordCmd = "PWD";
    private const string _DelimiterTypeCmd = "DelimiterType";
    private const string _CustomDelimiterCmd = "Delimiter";
    /// <summary>
    /// Indexed by DelimiterType 0 to 3 to get a one-letter delimiter code; type 4 means a custom
    /// delimiter instead.
    /// </summary>
    private const string _DefinedDelimTypes = "MQCT";
    private const string _IDocDataFileCmd = "IDoc";
    private const string _DeleteIDocFileCmd = "DIDoc";
    private const string _OpenDocumentLimit = "OpenDocumentLimit";
    private const string _OpenDocumentIdle = "OpenDocumentIdleTime";
    private const string _OpenDocumentRefresh = "OpenDocumentRefreshTime";
    #endregion

    #region Members

    // Builder to hold switch string.
    private StringBuilder _cmdLineBuilder;

    // Parsed PropertyBag for options.
    private XmlNodeWrapper _btCmdHandler;

    // Parsed PropertyBag for properties.
    private XmlNodeWrapper _properties;

    #endregion

    #region Public 
    
    /// <summary>
    /// Handler-level settings come from the BarTenderCommandHandler node. They return null or a
    /// default value when the object was built from a Properties node alone.
    /// </summary>
    public string UniqueID
    {
        get { return (string)(_btCmdHandler != null ? _btCmdHandler["UniqueID"] : null); }
    }

    public string Name
    {
        get { return (string)(_btCmdHandler != null ? _btCmdHandler["Name"] : null); }
    }
    
    public string Account
    {
        get { return (string)(_btCmdHandler != null ? _btCmdHandler["Account"] : null); }
    }
    
    public string Password
    {
        get { return (string)(_btCmdHandler != null ? _btCmdHandler["Password"] : null); }
    }
    
    public int ProcessCount
    {
        get { return _btCmdHandler == null ? 0 : (int)_btCmdHandler["ProcessCount"]; }
    }

    public int LoadProtocol
    {
        get { return _btCmdHandler == null ? -1 : (int)_btCmdHandler["LoadProtocol"]; }
    }
    
    public int VisibleWindows
    {
        get 
        { 
            if (_btCmdHandler == null)
            {
                return -1;
            }
            
            // Unlike ProcessCount, this also tolerates a missing VisibleWindows child and returns
            // -1 for it.
            XmlNodeWrapper node = _btCmdHandler["VisibleWindows"];

            return node == null ? -1 : (int)node;
        }
    }

    public bool UseAccount
    {
        get { return _btCmdHandler == null ? false : (bool)_btCmdHandler["UseAccount"]; }
    }
    
    public int MaxRetries
    {
        get 
        { 
            if (_btCmdHandler == null)
            {
                return 0;
            }
            
            XmlNodeWrapper node = _btCmdHandler["MaxRetries"];
            
            return node == null ? 0 : (int)node;
        }
    }

    public string HandlerID
    {
        // Startup settings are read from the Properties node with direct casts and have no default
        // for a missing child.
        get { return (string)_properties ["HandlerID"]; }
    }

    public string HandlerName
    {
        get { return (string)_properties ["HandlerName"]; }
    }

    public int LoadFormatType
    {
        get { return (int)_properties ["LoadFormatType"]; }
    }

    public int PrinterType
    {
        get { return (int)_properties ["PrinterType"]; }
    }

    public string FormatFileName
    {
        get { return (string)_properties ["FormatFileName"]; }
    }

    public string FormatNameField
    {
        get { return (string)_properties ["FormatNameField"]; }
    }

    public string PrinterName
    {
        get { return (string)_properties ["PrinterName"]; }
    }

    public string PrinterNameField
    {
        get { return (string)_properties ["PrinterNameField"]; }
    }

    public bool Print
    {
        get { return (bool)_properties ["Print"]; }
    }

    public bool UseCopies
    {
        get { return (bool)_properties ["UseCopies"]; }
    }
    
    public int Copies
    {
        get { return (int)_properties ["Copies"]; }
    }
    
    public bool UseSerializedCopies
    {
        get { return (bool)_properties ["UseSerializedCopies"]; }
    }
    
    public int SerializedCopies
    {
        get { return (int)_properties ["SerializedCopies"]; }
    }
    
    public bool UseDatabase
    {
        get { return (bool)_properties ["UseDatabase"]; }
    }
    
    public bool UseStartRecord
    {
        get { return (bool)_properties ["UseStartRecord"]; }
    }
    
    public int StartRec
    {
        get { return (int)_properties ["StartRec"]; }
    }
    
    public bool ShowPrintDlg
    {
        get { return (bool)_properties ["ShowPrintDlg"]; }
    }
    
    public bool UseTextDatabaseFile
    {
        get { return (bool)_properties ["UseTextDatabaseFile"]; }
    }

    public string TextDatabaseFileName
    {
        get { return (string)_properties ["TextDatabaseFileName"]; }
    }
    
    public bool SetDelimiter
    {
        get { return (bool)_properties ["SetDelimiter"]; }
    }
    
    public int DelimiterType
    {
        get { return (int)_properties [BarTenderCommandOptions._DelimiterTypeCmd]; }
    }
    
    public string Delimiter
    {
        get { return (string)_properties [BarTenderCommandOptions._CustomDelimiterCmd]; }
    }
    
    public bool FirstRecordHasFieldName
    {
        get { return (bool)_properties ["FirstRecordHasFieldName"]; }
    }
    
    public bool DeleteTextDatabase
    {
        get { return (bool)_properties ["DeleteTextDatabase"]; }
    }

    public bool UseIDocFile
    {
        get { return (bool)_properties ["UseIDocFile"]; }
    }
    
    public bool DeleteIDoc
    {
        get { return (bool)_properties ["DeleteIDoc"]; }
    }

    public string IDocFileName
    {
        get { return (string)_properties ["IDocFileName"]; }
    }

    public string OdbcOleDbUserName
    {
        get { return (string)_properties ["OdbcOleDbUserName"]; }
    }

    public string OdbcOleDbPassword
    {
        get { return (string)_properties ["OdbcOleDbPassword"]; }
    }

    public string AdditionalCommands
    {
        get { return (string)_properties ["AdditionalCommands"]; }
    }

    public bool CloseFormats
    {
        get { return (bool)_properties ["CloseFormats"]; }
    }

    public bool SaveFormats
    {
        get { return (bool)_properties ["SaveFormats"]; }
    }

    public int OpenDocumentLimit
    {
        get 
        { 
            // These three settings return 0 when their child node is absent.
            XmlNodeWrapper node = _properties [_OpenDocumentLimit];
            
            return node == null ? 0 : (int)node;
        }
    }
    
    public int OpenDocumentIdleTime
    {
        get 
        { 
            XmlNodeWrapper node = _properties [_OpenDocumentIdle];
            
            return node == null ? 0 : (int)node;
        }
    }
    
    public int OpenDocumentRefreshTime
    {
        get 
        { 
            XmlNodeWrapper node = _properties [_OpenDocumentRefresh];
            
            return node == null ? 0 : (int)node;
        }
    }
    
    // Access to create command line switch string.
    public string CommandLine
    {
        get
        {
            // Clearing the builder makes each read rebuild the string from the current XML instead
            // of appending to an earlier result. The call order below fixes the order of switches
            // in the output.
            _cmdLineBuilder = null;
            FormatCommandFormat();
            FormatCommandPrinter();
            FormatCommandPrint();
            FormatCommandDatabase();
            FormatCommandIDoc();
            FormatCommandSecurity();
            FormatCommandGeneral();
        
            // Stays null when no helper appended anything, because only AppendSpaceIfNotEmpty
            // creates the builder.
            if (_cmdLineBuilder == null)
            {
                return string.Empty;
            }
            else
            {
                return _cmdLineBuilder.ToString();
            }
        }
    }

    #endregion

    #region Constructor

    public BarTenderCommandOptions(XmlNodeWrapper node)
    {
        // With the handler node, properties come from its StartupCommand/Properties child. With a
        // bare Properties node, _btCmdHandler stays null and the handler-level getters fall back
        // to their defaults.
        if (node.XmlNode.Name == "BarTenderCommandHandler")
        {
            _btCmdHandler = node;
            _properties = _btCmdHandler ["StartupCommand/Properties"];
        }
        else if (node.XmlNode.Name == "Properties")
        {
            _properties = node;
        }
        else
        {
            throw new ArgumentException("Only <BarTenderCommandHandler> or <Properties> node are valid.");
        }
    }

    #endregion

    #region Helpers
        
    private void FormatCommandFormat()
    {
        // LoadFormatType 1 takes file names from FormatFileName, 2 names a field that holds the
        // file name, and any other value adds no format switch.
        switch (LoadFormatType)
        {
            case 1:  // File name in the BTW section.
                if (FormatFileName != null && FormatFileName != string.Empty)
                {
                    // Picks out each double-quoted name, keeping its quotes. For "a.btw" "b.btw"
                    // this yields /AF="a.btw" /F="b.btw": the first name is opened as the active
                    // format and the rest follow with /F, written unquoted here because each match
                    // already carries its quotes.
                    Regex filenameRegex = new Regex("(\"[^\"]+\")");

                    bool firstPart = false;

                    foreach (Match part in filenameRegex.Matches(FormatFileName))
                    {
                        if (!firstPart)
                        {
                            AppendParameterAndValue(_FormatActiveCmd, part.Value, false);
                            firstPart = true;
                        }
                        else
                        {
                            AppendParameterAndValue(_FormatCmd, part.Value, false); 
                        }
                    }

                    // No quoted part was found, so the whole text is treated as one name and
                    // quoted here; for example, c:\x.btw becomes /AF="c:\x.btw".
                    if (!firstPart)
                    {
                        AppendParameterAndValue (_FormatActiveCmd, FormatFileName, true);
                    }
                }
                break;
            case 2 :  // File name in a specified field.
                AppendParameterAndValue (_FormatFieldCmd, FormatNameField, true);
                break;
            default: break;
        }
    }

    private void FormatCommandPrinter()
    {
        // PrinterType 1 names the printer directly and 2 names a field that holds it; any other
        // value adds nothing.
        switch (PrinterType)
        {
            case 1:  // Specified printer in BTW section.
                AppendParameterAndValue (_PrinterNameCmd, PrinterName, true);
                break;
            case 2:  // Specified printer in a field.
                AppendParameterAndValue (_PrintFieldNameCmd, PrinterNameField, true);
                break;
            default: break;
        }
    }

    private void FormatCommandPrint()
    {
        if (!Print) return;

        // Print letters are joined into one switch. With UseDatabase and ShowPrintDlg both true
        // this gives /QPD; with neither it gives just /P.
        string options = string.Empty;

        if (UseDatabase)
        {
            options = _UseDatabaseCmd;
        }

        options += _PrintCmd;

        if (ShowPrintDlg)
        {
            options += _ShowDlgCmd;
        }
        
        AppendSwitch(options);

        // Copy, serialized-copy and start-record numbers follow as separate unquoted switches,
        // such as /C=3.
        if (UseCopies)
        {
            AppendParameterAndValue(_CopiesCmd, Copies, false);
        }

        if (UseSerializedCopies)
        {
            AppendParameterAndValue (_SerializedCmd, SerializedCopies, false);
        }

        if (UseStartRecord)
        {
            AppendParameterAndValue (_StartRecNumCmd, StartRec, false);
        }
    }

    private void FormatCommandDatabase()
    {
        // Requires both the flag and a non-empty file name. The delimiter, field-name and delete
        // switches are only written after the data file switch.
        if (!UseTextDatabaseFile) return;

        if (string.IsNullOrEmpty(TextDatabaseFileName)) return;

        AppendParameterAndValue (_DataFileNameCmd, TextDatabaseFileName, true);

        if (SetDelimiter)
        {
            int delimType = DelimiterType;
            // Type 4 writes the custom Delimiter, quoted. Types 0 to 3 take one letter from
            // _DefinedDelimTypes; for example, 2 gives /DelimiterType=C. Any other value makes
            // Substring throw ArgumentOutOfRangeException.
            if (delimType == 4)
            {
                AppendParameterAndValue (_CustomDelimiterCmd, Delimiter, true);
            }
            else
            {
                AppendParameterAndValue (BarTenderCommandOptions._DelimiterTypeCmd, BarTenderCommandOptions._DefinedDelimTypes.Substring (delimType, 1), false); // one char delimiter.
            }
        }

        if (FirstRecordHasFieldName)
        {
            AppendSwitch (_FirstRecNamesCmd);
        }

        if (DeleteTextDatabase)
        {
            AppendSwitch (_DeleteDataFileCmd);
        }
    }

    private void FormatCommandIDoc()
    {
        // Follows the same pattern as the data file: nothing is written unless the flag is set and
        // a file name is given.
        if (!UseIDocFile) return;

        if (string.IsNullOrEmpty(IDocFileName)) return;

        AppendParameterAndValue (_IDocDataFileCmd, IDocFileName, true);

        if (DeleteIDoc)
        {
            AppendSwitch (_DeleteIDocFileCmd);
        }
    }

    private void FormatCommandSecurity()
    {
        // Each credential is added only when non-empty and is quoted like other text values.
        if (!string.IsNullOrEmpty(OdbcOleDbUserName))
        {
            AppendParameterAndValue (_UserIDCmd, OdbcOleDbUserName, true);
        }
        if (!string.IsNullOrEmpty(OdbcOleDbPassword))
        {
            AppendParameterAndValue (_UserPasswordCmd, OdbcOleDbPassword, true);
        }
    }

    private void FormatCommandGeneral()
    {
        if (CloseFormats)
        {
            AppendSwitch (_CloseFormats);
        }
        if (SaveFormats)
        {
            AppendSwitch (_SaveFormats);
        }
        // Appended verbatim after a separating space, with no added slash or quoting, so the text
        // is passed through exactly as written.
        if (!string.IsNullOrEmpty(AdditionalCommands))
        {
            AppendSpaceIfNotEmpty();
            _cmdLineBuilder.Append (AdditionalCommands);
        }
    }
    
    private void FormatCommandInternals()
    {
        // Each switch is added only when its child exists in the Properties node, so a missing
        // setting is left out instead of being written as 0.
        if(_properties.HasChild(_OpenDocumentLimit))
            AppendParameterAndValue(_OpenDocumentLimit, OpenDocumentLimit, false);
        
        if(_properties.HasChild(_OpenDocumentIdle))
            AppendParameterAndValue(_OpenDocumentIdle, OpenDocumentIdleTime, false);
        
        if(_properties.HasChild(_OpenDocumentRefresh))
            AppendParameterAndValue(_OpenDocumentRefresh, OpenDocumentRefreshTime, false);
    }

    private void AppendParameterAndValue(string parameter, object value, bool quoteValue)
    {
        // Builds /name=value, quoting text values and doubling any embedded quotes; for example,
        // a"b becomes /X="a""b". Convert.ToString turns a null value into an empty string, which
        // gives /X="" when quoted.
        AppendSpaceIfNotEmpty();
        string strValue = Convert.ToString(value);
        if (quoteValue)
        {
            strValue = strValue.Replace("\"", "\"\"");
            _cmdLineBuilder.AppendFormat(@"/{0}=""{1}""", parameter, strValue);
        }
        else
        {
            _cmdLineBuilder.AppendFormat(@"/{0}={1}", parameter, strValue);
        }
    }

    private void AppendSwitch(string optionString)
    {
        AppendSpaceIfNotEmpty();
        _cmdLineBuilder.AppendFormat(@"/{0}", optionString);
    }

    private void AppendSpaceIfNotEmpty()
    {
        // Creates the builder on first use, with no leading space. Later calls put one space
        // before each new switch.
        if (_cmdLineBuilder == null)
        {
            _cmdLineBuilder = new StringBuilder();
        }
        else if (_cmdLineBuilder.Length != 0)
        {
            _cmdLineBuilder.Append(" ");
        }
    }

    #endregion
}
}
