/*
 * Opens an IDoc data file for reading as an ADO.NET connection and derives its column schema from
 * a separate parser definition file. Open validates the connection string and opens the data file
 * behind a LineReader. It then parses the definition line by line through ReadRecords and
 * ReadSegments, which build a tree of ParserSegment nodes under IDocControlSegment, and
 * ConstructSchema flattens that tree into the schema table and the segment and field lists. The
 * parse methods share _parserReader and a tree cursor, and use GetLine and UnGetLine so a called
 * reader can check again the line that made its caller call it. Finally Open reads the first data
 * line for the file's IDoc type and release, sets IsValid, and pushes that line back.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Text;
using System.Data.Common;
using System.Collections.Generic;
using Seagull.Data.ClientBase;
using Seagull.Data.SAPIDocFileClient.Properties;



namespace Seagull.Data.SAPIDocFileClient
{
    /// <summary>
    /// Implements DbConnection over two files named in the connection string: the data file, kept
    /// open through LineReader, and the parser definition, read once per Open; transactions are not
    /// supported.
    /// </summary>
    public class SAPIDocFileDbConnection : DbConnection, Core.IFieldTypeProvider
    {
        private const string FieldTypeKey = "field type";

        /// <summary>
        /// Returned by GetSchema and counted by FieldCount. The same instance is reused:
        /// ConstructSchema clears its rows and columns on every successful parse, and Close leaves
        /// it as it is.
        /// </summary>
        private DataTable _schemaDataTable = new DataTable();
        /// <summary>
        /// Stack of repeat flags for the groups enclosing the segment being read; ReadGroup pushes
        /// and pops entries, and ReadSegment treats a segment as repeatable if any entry is true.
        /// </summary>
        private List<bool> _groupRepeatable = new List<bool>();
        /// <summary>
        /// Distinct names from BEGIN_IDOC lines in the order first seen, including IDocs that were
        /// skipped because they differ from IDocType.
        /// </summary>
        private List<string> _IDocNameList = new List<string>();

        public override string ConnectionString
        {
            get
            {
                return _connectionStringBuilder.ConnectionString;
            }
            set
            {
                _connectionStringBuilder.ConnectionString = value;
                // IDocType follows the connection string here; if that leaves it empty, ReadIDoc
                // later fills it with the first IDoc name in the parser definition.
                IDocType = _connectionStringBuilder.IDocType;
            }
        }
        /// <summary>
        /// Kept apart from ConnectionString: this builder supplies field types, case sensitivity
        /// and the group change segment name, while file paths come from the connection string.
        /// </summary>
        public string ProviderParametersString
        {
            get
            {
                return _providerParametersStringBuilder.ConnectionString;
            }
            set
            {
                _providerParametersStringBuilder.ConnectionString = value;
            }
        }
        /// <summary>
        /// Consulted by ConstructSchema and GetFieldType; a value set after Open affects
        /// GetFieldType at once but the schema table only after the next Open.
        /// </summary>
        public SAPIDocFields SAPIDocFields
        {
            get
            {
                return _providerParametersStringBuilder.SAPIDocFields;
            }

            set
            {
                _providerParametersStringBuilder.SAPIDocFields = value;
            }
        }
        public bool CaseSensitiveQuery
        {
            get
            {
                return _providerParametersStringBuilder.CaseSensitiveQuery;
            }
        }

        public bool UseEmptyData
        {
            get { return _connectionStringBuilder.UseEmptyData; }
            set { _connectionStringBuilder.UseEmptyData = value; }
        }
        public override string Database
        {
            get { return _databaseName; }
        }

        public override string DataSource
        {
            get { return string.Empty; }
        }


        public override string ServerVersion
        {
            get { return ServerVersionValue; }
        }

        public override ConnectionState State
        {
            get { return _connectionState; }
        }
        /// <summary>
        /// Created by Open and disposed and nulled by Close; Open leaves its first line pushed back
        /// so the next reader starts at the control record.
        /// </summary>
        public LineReader LineReader { get; private set; }
        /// <summary>
        /// Holds the specific cause of the last open or parse failure, while the exception Open
        /// throws for a parse failure carries only a message naming the parser file.
        /// </summary>
        public string FileOpenErrorMessage { get; private set; }
        public string IDocType { get; private set; }
        /// <summary>
        /// Cut from the data file's first line at the IDOCTYP and DOCREL positions of the control
        /// record; left unset when the definition lacks either field.
        /// </summary>
        public string IDocFileIDocType { get; private set; }
        public string IDocFileRelease { get; private set; }
        public string Release { get; private set; }
        /// <summary>
        /// False before any Open and after Close; Open assigns it only when both control fields
        /// were found.
        /// </summary>
        public bool IsValid { get; private set; }
        public List<string> IDocNameList { get { return _IDocNameList; } }
        /// <summary>
        /// Root of the segment tree: its fields describe the control record and its Child chain
        /// holds the data segments; recreated on each Open and nulled when parsing fails.
        /// </summary>
        public ParserSegment IDocControlSegment { get; private set; }
        /// <summary>
        /// Holds the data record layout; it is not linked into the tree, so its fields never become
        /// schema columns.
        /// </summary>
        public ParserSegment IDocDataSegment { get; private set; }
        /// <summary>
        /// Filled by ConstructSchema in the order ConstructParserSegmentList visits segments; null
        /// until the first successful parse.
        /// </summary>
        public List<ParserSegment> ParserSegmentList { get; private set; }
        public List<ParserField> ParserFieldList { get; private set; }
        /// <summary>
        /// One schema row per field, so this is the column count; 0 before any parse has built
        /// rows.
        /// </summary>
        public int FieldCount
        {
            get
            {
                if (_schemaDataTable == null)
                {
                    return 0;
                }
                if (_schemaDataTable.Rows == null)
                {
                    return 0;
                }
                return _schemaDataTable.Rows.Count;
            }
        }
        public string GroupChangeSegmentName
        {
            get
            {
                return _providerParametersStringBuilder.MasterSegmentName;
            }
        }
        /// <summary>
        /// Reset to None at the start of each Open and copied from the builder when validation
        /// fails.
        /// </summary>
        public SAPIDocFileDbConnectionStringBuilder.SAPIDocFileDbConnectionStringErrorCode ConnectionStringErrorCode { get; set; }

        private static readonly string ServerVersionValue = "1";
        private static readonly string ColumnName = "ColumnName";
        private static readonly string DataType = "DataType";
        private static readonly string Width = "Width";
        /// <summary>
        /// Line keywords of the parser definition. Section and record markers, and BEGIN_FIELDS in
        /// ReadFields, are compared to whole lines with ==; the rest are matched only as line
        /// prefixes through BufferedParserLineBeginsWith.
        /// </summary>
        private static readonly string BEGIN_RECORD_SECTION = "BEGIN_RECORD_SECTION";
        private static readonly string BEGIN_CONTROL_RECORD = "BEGIN_CONTROL_RECORD";
        private static readonly string BEGIN_DATA_RECORD = "BEGIN_DATA_RECORD";
        private static readonly string BEGIN_STATUS_RECORD = "BEGIN_STATUS_RECORD";
        private static readonly string END_RECORD_SECTION = "END_RECORD_SECTION";
        private static readonly string DOCREL = "DOCREL";
        private static readonly string IDOCTYP = "IDOCTYP";
        private static readonly string END_CONTROL_RECORD = "END_CONTROL_RECORD";
        private static readonly string SEGNAM = "SEGNAM";
        private static readonly string SEGNUM = "SEGNUM";
        private static readonly string PSGNUM = "PSGNUM";
        private static readonly string END_DATA_RECORD = "END_DATA_RECORD";
        private static readonly string END_STATUS_RECORD = "END_STATUS_RECORD";
        private static readonly string BEGIN_SEGMENT_SECTION = "BEGIN_SEGMENT_SECTION";
        private static readonly string BEGIN_IDOC = "BEGIN_IDOC";
        private static readonly string END_SEGMENT_SECTION = "END_SEGMENT_SECTION";
        private static readonly string END_IDOC = "END_IDOC";
        private static readonly string EXTENSION = "EXTENSION";
        private static readonly string BEGIN_SEGMENT = "BEGIN_SEGMENT";
        private static readonly string BEGIN_GROUP = "BEGIN_GROUP";
        private static readonly string LEVEL = "LEVEL";
        private static readonly string BEGIN_FIELDS = "BEGIN_FIELDS";
        private static readonly string END_SEGMENT = "END_SEGMENT";
        private static readonly string END_GROUP = "END_GROUP";
        private static readonly string NAME = "NAME";
        private static readonly string TEXT = "TEXT";
        private static readonly string TYPE = "TYPE";
        private static readonly string LENGTH = "LENGTH";
        private static readonly string FIELD_POS = "FIELD_POS";
        private static readonly string BYTE_FIRST = "BYTE_FIRST";
        private static readonly string CHARACTER_FIRST = "CHARACTER_FIRST";
        private static readonly string BYTE_LAST = "BYTE_LAST";
        private static readonly string CHARACTER_LAST = "CHARACTER_LAST";
        private static readonly string END_FIELDS = "END_FIELDS";
        private static readonly string VALUE_TABLE = "VALUE_TABLE";
        private static readonly string VALUE = "VALUE";
        private static readonly string VALUE_TEXT = "VALUE_TEXT";

        /// <summary>
        /// Supplies the data and parser file paths, IDoc type, release, table name and
        /// UseEmptyData; IsConnectionStringValid is checked at the start of every Open.
        /// </summary>
        private SAPIDocFileDbConnectionStringBuilder _connectionStringBuilder = new SAPIDocFileDbConnectionStringBuilder();
        private SAPIDocProviderParametersStringBuilder _providerParametersStringBuilder = new SAPIDocProviderParametersStringBuilder();
        /// <summary>
        /// Reader over the parser definition; exists only inside ReadSegmentsAndConstructSchema,
        /// which closes and nulls it on every path once it was opened.
        /// </summary>
        private LineReader _parserReader;
        /// <summary>
        /// Tree cursor: the last segment attached and its level. ReadIDoc resets them to the
        /// control segment and 0.
        /// </summary>
        private ParserSegment _currentSegment;
        private int _currentLevel;
        /// <summary>
        /// Set once the first segment is attached; until then ReadGroup pushes no repeat flag, so a
        /// group around the first segment does not mark its segments repeatable.
        /// </summary>
        private bool _firstSegmentRead;
        /// <summary>
        /// Data file name without extension, set by Open and reported as Database.
        /// </summary>
        private string _databaseName;
        private ConnectionState _connectionState;

        public SAPIDocFileDbConnection()
        {
            ConnectionStringErrorCode = SAPIDocFileDbConnectionStringBuilder.SAPIDocFileDbConnectionStringErrorCode.None;
            _connectionState = ConnectionState.Closed;
        }

        public SAPIDocFileDbConnection(string connectionString, string providerParametersString) : this()
        {
            ConnectionString = connectionString;
            ProviderParametersString = providerParametersString;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Has no effect; Database always reports the data file name.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
        }

        protected override DbCommand CreateDbCommand()
        {
            // No connection is assigned to the command here.
            return new SAPIDocFileDbCommand();
        }

        /// <summary>
        /// Order matters: the connection string is checked and the data file opened first, then the
        /// parser definition is read, and only after the control record layout is known can the
        /// first data line be decoded.
        /// </summary>
        public override void Open()
        {
            string iDocFileDataStr;
            FileStream idoctyp;
            TextReader textReader;

            try
            {
                // Reset so a code from an earlier failed Open does not linger.
                ConnectionStringErrorCode = SAPIDocFileDbConnectionStringBuilder.SAPIDocFileDbConnectionStringErrorCode.None;
                if (!_connectionStringBuilder.IsConnectionStringValid())
                {
                    ConnectionStringErrorCode = _connectionStringBuilder.ConnectionStringErrorCode;
                    _connectionState = ConnectionState.Closed;
                    // Caught by the handler below, which stores its message in
                    // FileOpenErrorMessage and throws it again.
                    throw new Exception(GetConnectionErrorString());
                }

                iDocFileDataStr = _connectionStringBuilder.IDocFilePathName;
                // FileShare.Read lets others read the file while it is open here but refuses opens
                // for writing.
                idoctyp = new FileStream(iDocFileDataStr, FileMode.Open, FileAccess.Read, FileShare.Read);
                bool detectEncoding = true;
                // Encoding.Default is only the fallback; with detection on, a byte order mark at
                // the start of the file selects the encoding.
                textReader = new StreamReader(idoctyp, Encoding.Default, detectEncoding);
                LineReader = new LineReader(textReader, true);
                _connectionState = ConnectionState.Open;
            }
            catch (Exception ex)
            {
                FileOpenErrorMessage = ex.Message;
                _connectionState = ConnectionState.Closed;
                throw new Exception(FileOpenErrorMessage);
            }

            // Reached only when the try block succeeded, since every failure there throws.
            _databaseName = Path.GetFileNameWithoutExtension(iDocFileDataStr);
            Release = _connectionStringBuilder.Release;
            // Fresh segments per Open, so a repeated Open does not add fields to those of an
            // earlier parse.
            IDocControlSegment = new ParserSegment();
            IDocDataSegment = new ParserSegment();
            if (!ReadSegmentsAndConstructSchema())
            {
                _connectionState = ConnectionState.Closed;
                IDocControlSegment = null;
                IDocDataSegment = null;
                // The specific reason stays in FileOpenErrorMessage; this message names only the
                // parser file.
                throw new Exception(string.Format(Resources.ParserFileOpenError, _connectionStringBuilder.ParserFilePathName));
            }

            // Reads the first line of the data file, taken as the control record, so IDOCTYP and
            // DOCREL can be cut out at their definition positions.
            LineReader.GetLine();
            ParserField parserField = IDocControlSegment.GetField(IDOCTYP);
            ParserField parserField1 = IDocControlSegment.GetField(DOCREL);
            if ((parserField != null) && (parserField1 != null))
            {
                IDocFileIDocType = GetFieldValueFromBufferedLine(parserField);
                IDocFileRelease = GetFieldValueFromBufferedLine(parserField1);
                // An empty IDocType or Release turns that check off. Release uses string
                // CompareTo, so with Release "46C" a file release of "46B" passes and "46D" fails.
                IsValid = ((string.IsNullOrEmpty(IDocType)) || (IDocFileIDocType == IDocType)) &&
                    ((string.IsNullOrEmpty(Release)) || (IDocFileRelease.CompareTo(Release) <= 0));
            }
            // Pushes the first line back so the next reader of LineReader sees the control record
            // again.
            LineReader.UnGetLine();

        }
        /// <summary>
        /// Cuts a field by its 1-based position, clipped at the line end and trimmed. For Position
        /// 34 and Length 30 on a 50-character line: index 33, length Math.Min(30, 17) = 17. A line
        /// ending before the field starts gives null.
        /// </summary>
        private string GetFieldValueFromBufferedLine(ParserField parserField)
        {
            int index = parserField.Position - 1;
            int length = Math.Min(parserField.Length, LineReader.BufferedLine.Length - index);
            if (length <= 0)
            {
                return null;
            }
            string str = LineReader.BufferedLine.Substring(index, length);
            return str.Trim();
        }

        /// <summary>
        /// Can be called more than once, since a null reader is skipped. The schema table and the
        /// segment tree are left in place.
        /// </summary>
        public override void Close()
        {

            if (LineReader != null)
            {
                LineReader.Close();
                LineReader.Dispose();
                LineReader = null;
            }
            _connectionState = ConnectionState.Closed;
            IsValid = false;
        }
        /// <summary>
        /// Returns the connection's own table, not a copy, so changes made by a caller show in
        /// FieldCount and later GetSchema calls.
        /// </summary>
        public override DataTable GetSchema()
        {
            return _schemaDataTable;
        }

        /// <summary>
        /// The collection name is ignored.
        /// </summary>
        public override DataTable GetSchema(string collectionName)
        {
            return _schemaDataTable;
        }

        /// <summary>
        /// Uses the DbConnection base implementation, which throws NotSupportedException.
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            return base.GetSchema(collectionName, restrictionValues);
        }

        /// <summary>
        /// Is it a string field?
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public bool IsStringField(string fieldName)
        {
            // Compares full type names; an unknown field, or a type name Type.GetType cannot
            // resolve, gives false.
            var fieldType = GetFieldType(fieldName);
            if (fieldType == null)
                return false;
            var stringType = typeof(string);
            return stringType.FullName == fieldType.FullName;
        }

        /// <summary>
        /// Get the .NET type of a field.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns>The type of the field, or null if no fields are known or the field is not found.</returns>
        public Type GetFieldType(string fieldName)
        {
            if (SAPIDocFields == null || SAPIDocFields.Fields == null || SAPIDocFields.Fields.Count == 0)
                return null;

            Field field = FuzzyFindLastKnownField(fieldName);
            if (field == null)
                return null;

            // Type.GetType returns null for a name it cannot resolve, so a known field can still
            // give null.
            return Type.GetType(field.FieldType);
        }

        /// <summary>
        /// Field names coming from an expression will sometimes have a prefix, like "S1.IBLOCK", when the correct field is in the provider parameter string, 
        /// with the name IBLOCK.  If an exact match is not found, look for a known field whose compound name ends the field name.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private Field FuzzyFindLastKnownField(string fieldName)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
                return null;

            // List order decides ties: the first exact match wins, and in the suffix pass below
            // the first field whose delimited compound name ends fieldName is returned.
            Field field = SAPIDocFields.Fields.FirstOrDefault(search => Field.CompoundName(search, delimit: false) == fieldName);

            if (field != null)
                return field;

            foreach (Field search in SAPIDocFields.Fields)
                if (fieldName.EndsWith(Field.CompoundName(search, delimit: true)))
                    return search;

            return null;
        }

        /// <summary>
        /// Returns false, usually with FileOpenErrorMessage set, when the definition cannot be
        /// opened or parsed. The record section must precede the segment section, and the schema is
        /// built only after both parsed.
        /// </summary>
        private bool ReadSegmentsAndConstructSchema()
        {
            string parserFileDataStr;
            FileStream idoctyp;

            try
            {
                parserFileDataStr = _connectionStringBuilder.ParserFilePathName;
                idoctyp = new FileStream(parserFileDataStr, FileMode.Open, FileAccess.Read, FileShare.Read);
                _parserReader = new LineReader(new StreamReader(idoctyp, Encoding.Default, true), true);
            }
            catch (Exception ex)
            {
                FileOpenErrorMessage = ex.Message;
                // Close also disposes the data file reader opened by Open, so the connection ends
                // fully closed.
                Close();
                return false;
            }

            // The reader's ErrorState is checked right after construction and handled like a
            // failure to open the file.
            if (_parserReader.ErrorState)
            {
                FileOpenErrorMessage = _parserReader.ErrorMessage;
                _parserReader.Close();
                _parserReader.Dispose();
                _parserReader = null;
                Close();
                return false;
            }

            try
            {
                if (!ReadRecords()) return false;
                if (!ReadSegments()) return false;
                ConstructSchema();
                return true;
            }
            finally
            {
                // The definition is read once per Open, so the file is not held after it.
                _parserReader.Close();
                _parserReader.Dispose();
                _parserReader = null;
            }
        }
        /// <summary>
        /// Builds one schema row per field, in tree order: ColumnName is SEGMENT-qualified,
        /// DataType comes from the provider parameters or defaults to string, and Width is the
        /// field length. Rows left from an earlier Open are cleared first.
        /// </summary>
        private void ConstructSchema()
        {
            // New lists each time, so nothing from an earlier parse is carried over.
            ParserSegmentList = new List<ParserSegment>();
            ParserFieldList = new List<ParserField>();
            // Starts at the first data segment; the control segment's own fields are not schema
            // columns.
            ConstructParserSegmentList(IDocControlSegment.Child);

            _schemaDataTable.Rows.Clear();
            _schemaDataTable.Columns.Clear();
            // These fixed names resolve to core types, giving String, Type and Int32 columns.
            _schemaDataTable.Columns.Add(new DataColumn(ColumnName, Type.GetType("System.String")));
            _schemaDataTable.Columns.Add(new DataColumn(DataType, Type.GetType("System.Type")));
            _schemaDataTable.Columns.Add(new DataColumn(Width, Type.GetType("System.Int32")));
            SAPIDocFields SAPIDocFields = _providerParametersStringBuilder.SAPIDocFields;

            foreach (ParserSegment parserSegment in ParserSegmentList)
            {
                foreach (ParserField parserField in parserSegment.Fields)
                {
                    object[] arr = new object[3];
                    arr[0] = parserField.FullName;
                    if (SAPIDocFields != null)
                    {
                        List<Field> fields = SAPIDocFields.Fields;
                        // Matches on the undelimited compound name, the same form
                        // ConstructParserSegmentList stores in FullName, so the two must stay in
                        // step.
                        Field ff = fields.FirstOrDefault((Field search) => { return Field.CompoundName(search, delimit: false) == parserField.FullName; });
                        if (ff != null)
                        {
                            arr[1] = Type.GetType(ff.FieldType);
                        }
                        else
                        {
                            arr[1] = Type.GetType("System.String");
                        }
                    }
                    else
                    {
                        arr[1] = Type.GetType("System.String");
                    }
                    arr[2] = Convert.ToInt32(parserField.Length);
                    _schemaDataTable.Rows.Add(arr);
                }
            }
            // The table name comes from the connection string, not from the IDoc type.
            _schemaDataTable.TableName = _connectionStringBuilder.TableName;

        }
        /// <summary>
        /// Visits a segment, then its whole sibling chain, then its children. For a root child A
        /// with child A1 and sibling B with child B1, the list is A, B, B1, A1. FullName is set
        /// here, before ConstructSchema reads it.
        /// </summary>
        private void ConstructParserSegmentList(ParserSegment parserSegment)
        {
            if (parserSegment == null) return;
            ParserSegmentList.Add(parserSegment);
            foreach (ParserField parserField in parserSegment.Fields)
            {
                parserField.FullName = Field.CompoundName(parserSegment.Name, parserField.Name, delimit: false);
                ParserFieldList.Add(parserField);
            }
            ConstructParserSegmentList(parserSegment.Sibling);
            ConstructParserSegmentList(parserSegment.Child);
        }

        /// <summary>
        /// Expects BEGIN_RECORD_SECTION first. The control, data and status records may each be
        /// absent but, when present, must come in that order, followed by END_RECORD_SECTION.
        /// </summary>
        private bool ReadRecords()
        {
            if (!_parserReader.GetLine()) return false;
            if (_parserReader.BufferedLine == BEGIN_RECORD_SECTION)
            {
                if (!_parserReader.GetLine()) return false;
                if (_parserReader.BufferedLine == BEGIN_CONTROL_RECORD)
                {
                    // Pushed back because ReadDC checks the BEGIN line itself; the data and status
                    // records follow the same pattern.
                    _parserReader.UnGetLine();
                    if (!ReadDC()) return false;
                    // Reads the line after the record so the next check sees it.
                    if (!_parserReader.GetLine()) return false;
                }
                if (_parserReader.BufferedLine == BEGIN_DATA_RECORD)
                {
                    _parserReader.UnGetLine();
                    if (!ReadDD()) return false;
                    if (!_parserReader.GetLine()) return false;
                }
                if (_parserReader.BufferedLine == BEGIN_STATUS_RECORD)
                {
                    _parserReader.UnGetLine();
                    if (!ReadDS()) return false;
                    if (!_parserReader.GetLine()) return false;
                }
                if (_parserReader.BufferedLine != END_RECORD_SECTION)
                {
                    FileOpenErrorMessage = Resources.ErrMsgParserError;
                    return false;
                }
            }
            else
            {
                _parserReader.UnGetLine();
                FileOpenErrorMessage = Resources.ControlRecordRequired;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Parses the control record layout into IDocControlSegment, then passes RemoveUnusedFields
        /// the two names Open later looks up.
        /// </summary>
        private bool ReadDC()
        {
            if (!_parserReader.GetLine()) return false;
            if (_parserReader.BufferedLine != BEGIN_CONTROL_RECORD)
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            if (!ReadFields(IDocControlSegment)) return false;
            IDocControlSegment.RemoveUnusedFields(DOCREL, IDOCTYP, null);
            if (!_parserReader.GetLine()) return false;
            if (_parserReader.BufferedLine != END_CONTROL_RECORD)
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Works like ReadDC for the data record, passing SEGNAM, SEGNUM and PSGNUM; the result
        /// stays in IDocDataSegment.
        /// </summary>
        private bool ReadDD()
        {
            if (!_parserReader.GetLine()) return false;
            if (_parserReader.BufferedLine != BEGIN_DATA_RECORD)
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            if (!ReadFields(IDocDataSegment)) return false;
            IDocDataSegment.RemoveUnusedFields(SEGNAM, SEGNUM, PSGNUM);
            if (!_parserReader.GetLine()) return false;
            if (_parserReader.BufferedLine != END_DATA_RECORD)
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Skips the status record content: the loop tests the current line before reading, so it
        /// starts on BEGIN_STATUS_RECORD, stops at the first END_STATUS_RECORD, and fails at end of
        /// file.
        /// </summary>
        private bool ReadDS()
        {
            if (!_parserReader.GetLine()) return false;
            if (_parserReader.BufferedLine != BEGIN_STATUS_RECORD)
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            while (true)
            {
                if (_parserReader.BufferedLine == END_STATUS_RECORD) break;
                if (!_parserReader.GetLine()) return false;
            }
            return true;
        }
        /// <summary>
        /// Reads one or more IDocs after BEGIN_SEGMENT_SECTION. End of file right after an IDoc
        /// counts as success, so END_SEGMENT_SECTION is required only when some other line follows.
        /// </summary>
        private bool ReadSegments()
        {
            if (!_parserReader.GetLine())
            {
                FileOpenErrorMessage = Resources.ErrMsgNoSegments;
                return false;
            }
            if (_parserReader.BufferedLine != BEGIN_SEGMENT_SECTION)
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            do
            {
                if (!ReadIDoc()) return false;
                if (!_parserReader.GetLine())
                {
                    return true;
                }
                // Another IDoc follows; pushed back because ReadIDoc reads its BEGIN_IDOC line
                // itself.
                if (BufferedParserLineBeginsWith(BEGIN_IDOC))
                {
                    _parserReader.UnGetLine();
                    continue;
                }
                _parserReader.UnGetLine();
                break;
            }
            while (true);

            if (!_parserReader.GetLine()) return true;
            if (_parserReader.BufferedLine != END_SEGMENT_SECTION)
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Each IDoc starts the cursor again at the control segment, level 0. An IDoc whose name
        /// differs from a set IDocType is skipped up to its END_IDOC line, but its name still
        /// enters IDocNameList.
        /// </summary>
        private bool ReadIDoc()
        {
            _currentSegment = IDocControlSegment;
            _currentLevel = 0;

            if (!_parserReader.GetLine()) return false;
            if (!BufferedParserLineBeginsWith(BEGIN_IDOC))
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            string iDocType = GetName(BEGIN_IDOC.Length);
            if (IDocNameList.FindIndex((string str) => { return str == iDocType; }) == -1)
            {
                IDocNameList.Add(iDocType);
            }
            // With no type configured, the first IDoc in the definition decides which one is
            // parsed; later IDocs of other types are skipped.
            if (string.IsNullOrEmpty(IDocType))
            {
                IDocType = iDocType;
            }
            else
            if (IDocType != iDocType)
            {
                while (_parserReader.GetLine())
                {
                    if (BufferedParserLineBeginsWith(END_IDOC))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (!_parserReader.GetLine()) return false;
            // An EXTENSION line is optional and consumed if present; otherwise the line is pushed
            // back for the segment reader.
            if (!BufferedParserLineBeginsWith(EXTENSION))
            {
                _parserReader.UnGetLine();
            }
            if (!ReadSegmentOrGroup()) return false;
            if (!_parserReader.GetLine()) return false;
            // Fails without a message if the body does not end with END_IDOC.
            if (!BufferedParserLineBeginsWith(END_IDOC)) return false;
            return true;
        }
        /// <summary>
        /// Reads segments and groups until a line starts with neither keyword; that line, normally
        /// END_IDOC or END_GROUP, is pushed back for the caller. End of file inside the loop fails.
        /// </summary>
        private bool ReadSegmentOrGroup()
        {
            while (true)
            {
                if (!_parserReader.GetLine()) return false;
                if (BufferedParserLineBeginsWith(BEGIN_SEGMENT))
                {
                    _parserReader.UnGetLine();
                    if (!ReadSegment()) return false;
                }
                else if (BufferedParserLineBeginsWith(BEGIN_GROUP))
                {
                    _parserReader.UnGetLine();
                    if (!ReadGroup()) return false;
                }
                else
                {
                    break;
                }
            }
            _parserReader.UnGetLine();
            return true;
        }

        /// <summary>
        /// Lines between BEGIN_SEGMENT and LEVEL are skipped. After LEVEL one line is skipped, the
        /// next two are compared to decide repetition, and the line after them must start with
        /// BEGIN_FIELDS.
        /// </summary>
        private bool ReadSegment()
        {
            if (!_parserReader.GetLine()) return false;
            if (!BufferedParserLineBeginsWith(BEGIN_SEGMENT))
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            string segmentName = GetName(BEGIN_SEGMENT.Length);
            do
            {
                if (!_parserReader.GetLine())
                {
                    return false;
                }
            }
            while (!(BufferedParserLineBeginsWith(LEVEL)));
            // Takes the first run of digits, so "LEVEL 02" gives 2.
            int level = GetUnsignedLong(LEVEL.Length);
            // A LEVEL of 0 or 1 is raised by one, so a top-level segment at LEVEL 01 counts as
            // level 2, the same level as the first segment under the root.
            if (level <= 1)
            {
                level++;
            }
            if (!_parserReader.GetLine()) return false;
            if (!_parserReader.GetLine()) return false;
            string priorMaxString = GetName(7);
            if (!_parserReader.GetLine()) return false;
            string postMaxString = GetName(7);
            if (!_parserReader.GetLine()) return false;

            ParserSegment parserSegment = new ParserSegment();
            parserSegment.Name = segmentName;
            // Repeatable if the two compared lines differ or any enclosing group on
            // _groupRepeatable is repeatable.
            bool repeatable = (priorMaxString != postMaxString);
            if (!repeatable)
            {
                // check if under repeatable group
                for (int i = 0; i < _groupRepeatable.Count; i++)
                {
                    if (_groupRepeatable[i])
                    {
                        repeatable = true;
                        break;
                    }
                }
            }
            parserSegment.Repeatable = repeatable;

            // Climbs to the new segment's level, then attaches it: the same level becomes the
            // Sibling of the current segment with the same Parent, one deeper becomes its Child,
            // and a larger jump is an error. For levels 2, 3, 3, 2 named A, B, C, D: B is A's
            // child, C is B's sibling under A, and D climbs from C to A and becomes A's sibling.
            if (_currentLevel > 0)
            {
                while (level < _currentLevel)
                {
                    _currentSegment = _currentSegment.Parent;
                    _currentLevel--;
                }
                if (level == _currentLevel)
                {
                    _currentSegment.Sibling = parserSegment;
                    parserSegment.Parent = _currentSegment.Parent;
                }
                else if (level == _currentLevel + 1)
                {
                    _currentSegment.Child = parserSegment;
                    parserSegment.Parent = _currentSegment;
                }
                else
                {
                    FileOpenErrorMessage = Resources.ErrMsgParserError;
                    return false;
                }
            }
            else
            {
                // The IDoc's first segment hangs directly under the control segment whatever its
                // level.
                _currentSegment.Child = parserSegment;
                parserSegment.Parent = _currentSegment;
                _firstSegmentRead = true;
                if (level <= 1)
                {
                    level = 2;
                }
            }
            _currentSegment = parserSegment;
            _currentLevel = level;

            // The line read after the repeat lines is still buffered; pushed back because
            // ReadFields checks BEGIN_FIELDS itself.
            if (BufferedParserLineBeginsWith(BEGIN_FIELDS))
            {
                _parserReader.UnGetLine();
                if (!ReadFields(_currentSegment)) return false;
            }
            else
            {
                FileOpenErrorMessage = Resources.ErrMsgNoSegmentFields;
                return false;
            }

            // READ END_SEGMENT
            if (!_parserReader.GetLine()) return false;
            if (!BufferedParserLineBeginsWith(END_SEGMENT))
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }

            return true;
        }

        /// <summary>
        /// After BEGIN_GROUP two lines are skipped and the next two compared for the group's repeat
        /// flag. A group must open with a segment and may then hold more segments and nested groups
        /// before END_GROUP.
        /// </summary>
        private bool ReadGroup()
        {
            if (!_parserReader.GetLine()) return false;
            if (!BufferedParserLineBeginsWith(BEGIN_GROUP))
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }

            for (int i = 0; i < 2; i++)
            {
                if (!_parserReader.GetLine()) return false;
            }

            if (!_parserReader.GetLine()) return false;
            string priorMaxString = GetName(7);
            if (!_parserReader.GetLine()) return false;
            string postMaxString = GetName(7);
            bool added = false;
            if (_firstSegmentRead)
            {
                _groupRepeatable.Add(priorMaxString != postMaxString);
                added = true;
            }
            if (!ReadSegment()) return false;
            if (!ReadSegmentOrGroup()) return false;
            if (!_parserReader.GetLine()) return false;
            // Popped before END_GROUP is checked, so a mismatch there still leaves the stack as it
            // was before the group.
            if (added)
            {
                _groupRepeatable.RemoveAt(_groupRepeatable.Count - 1);
            }
            if (!BufferedParserLineBeginsWith(END_GROUP))
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each field is a fixed run of lines: NAME, TEXT, TYPE, LENGTH, FIELD_POS, a first
        /// position, a last position, then optional values. Only name, text, length and first
        /// position are kept; the first line not starting with NAME ends the list and must be
        /// END_FIELDS.
        /// </summary>
        private bool ReadFields(ParserSegment parserSegment)
        {
            if (!_parserReader.GetLine()) return false;
            if (_parserReader.BufferedLine != BEGIN_FIELDS)
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            while (true)
            {
                if (!_parserReader.GetLine()) return false;
                if (!BufferedParserLineBeginsWith(NAME))
                {
                    _parserReader.UnGetLine();
                    break;
                }
                string fieldName = GetName(NAME.Length);
                if (!_parserReader.GetLine()) return false;
                if (!BufferedParserLineBeginsWith(TEXT))
                {
                    FileOpenErrorMessage = Resources.ErrMsgParserError;
                    return false;
                }
                string fieldText = _parserReader.BufferedLine.Substring(TEXT.Length).Trim();
                if (!_parserReader.GetLine()) return false;
                if (!BufferedParserLineBeginsWith(TYPE))
                {
                    FileOpenErrorMessage = Resources.ErrMsgParserError;
                    return false;
                }
                if (!_parserReader.GetLine()) return false;
                if (!BufferedParserLineBeginsWith(LENGTH))
                {
                    FileOpenErrorMessage = Resources.ErrMsgParserError;
                    return false;
                }
                int fieldLength = GetUnsignedLong(LENGTH.Length);
                if (!_parserReader.GetLine()) return false;
                if (!BufferedParserLineBeginsWith(FIELD_POS))
                {
                    FileOpenErrorMessage = Resources.ErrMsgParserError;
                    return false;
                }
                if (!_parserReader.GetLine()) return false;
                int fieldPosition = 0;
                if (BufferedParserLineBeginsWith(BYTE_FIRST))
                {
                    // Kept 1-based; GetFieldValueFromBufferedLine subtracts 1 when cutting.
                    fieldPosition = GetUnsignedLong(BYTE_FIRST.Length);
                }
                else if (BufferedParserLineBeginsWith(CHARACTER_FIRST))
                {
                    fieldPosition = GetUnsignedLong(CHARACTER_FIRST.Length);
                }
                else
                {
                    FileOpenErrorMessage = Resources.ErrMsgParserError;
                    return false;
                }
                if (!_parserReader.GetLine()) return false;
                if (!BufferedParserLineBeginsWith(BYTE_LAST) && !BufferedParserLineBeginsWith(CHARACTER_LAST))
                {
                    FileOpenErrorMessage = Resources.ErrMsgParserError;
                    return false;
                }
                if (!ReadValues()) return false;
                ParserField parserField = new ParserField(fieldName, fieldText, fieldPosition, fieldLength);
                parserSegment.Fields.Add(parserField);
            }
            if (!_parserReader.GetLine()) return false;
            if (!BufferedParserLineBeginsWith(END_FIELDS))
            {
                FileOpenErrorMessage = Resources.ErrMsgParserError;
                return false;
            }
            return true;
        }

        private bool ReadValues()
        {
            // FIELD VALUE_TABLE or
            // FIELD VALUE
            // ...  VALUE_TEXT
            // ...  VALUE
            // ...  ...
            // ...  VALUE_TEXT
            // ...  VALUE
            if (!_parserReader.GetLine()) return false;
            // Tested before VALUE because the prefix test would also match VALUE_TABLE as VALUE;
            // that line is consumed and nothing more is read.
            if (BufferedParserLineBeginsWith(VALUE_TABLE))
            {
                return true;
            }
            if (BufferedParserLineBeginsWith(VALUE))
            {
                if (!_parserReader.GetLine()) return false;
                if (!BufferedParserLineBeginsWith(VALUE_TEXT))
                {
                    FileOpenErrorMessage = Resources.ErrMsgParserError;
                    return false;
                }
                while (true)
                {
                    if (!_parserReader.GetLine()) return false;
                    if (!BufferedParserLineBeginsWith(VALUE))
                    {
                        break;
                    }
                    if (!_parserReader.GetLine()) return false;
                    if (!BufferedParserLineBeginsWith(VALUE_TEXT))
                    {
                        FileOpenErrorMessage = Resources.ErrMsgParserError;
                        return false;
                    }
                }
            }
            // The line that ended the values belongs to the next field or to END_FIELDS, so it is
            // pushed back, as it also is when no value line was present.
            _parserReader.UnGetLine();
            return true;
        }

        /// <summary>
        /// Returns the buffered line from startIndex plus the length of NAME onward, trimmed;
        /// callers pass a keyword length, or 7 for the repeat lines.
        /// </summary>
        private string GetName(int startIndex)
        {
            return _parserReader.BufferedLine.Substring(startIndex + NAME.Length).Trim();
        }

        /// <summary>
        /// Skips to the first digit and takes the digits that follow, so a sign is dropped. For
        /// "LENGTH 000035" the text trims to "000035" and gives 35; a value too large for int is
        /// caught and yields 0.
        /// </summary>
        private int GetUnsignedLong(int startAtIndex)
        {
            string str = _parserReader.BufferedLine.Substring(startAtIndex).Trim();
            int i = 0;
            for (; i < str.Length; i++)
            {
                if (Char.IsDigit(str[i]))
                {
                    break;
                }
            }
            int j = i + 1;
            for (; j < str.Length; j++)
            {
                if (!Char.IsDigit(str[j]))
                {
                    break;
                }
            }
            str = str.Substring(i, j - i);
            int u = 0;
            try
            {
                u = int.Parse(str);
            }
            catch (Exception)
            {
            }
            return u;
        }

        /// <summary>
        /// Prefix test: "VALUE" also matches VALUE_TEXT and VALUE_TABLE lines. IndexOf(string)
        /// compares culture-sensitively, and null or empty lines never match.
        /// </summary>
        private bool BufferedParserLineBeginsWith(string str)
        {
            if (string.IsNullOrEmpty(_parserReader.BufferedLine)) return false;
            return (_parserReader.BufferedLine.IndexOf(str) == 0);
        }

        /// <summary>
        /// Maps the builder's error code to a resource message; None and any unlisted code fall
        /// through to UnknownError.
        /// </summary>
        private string GetConnectionErrorString()
        {
            switch (ConnectionStringErrorCode)
            {
                case SAPIDocFileDbConnectionStringBuilder.SAPIDocFileDbConnectionStringErrorCode.ConnectionStringEmpty:
                    return Resources.ConnectionStringEmpty;
                case SAPIDocFileDbConnectionStringBuilder.SAPIDocFileDbConnectionStringErrorCode.GroupChangeSegmentNameMissing:
                    return Resources.GroupChangeSegmentNameMissing;
                case SAPIDocFileDbConnectionStringBuilder.SAPIDocFileDbConnectionStringErrorCode.IDocFilePathNameMissing:
                    return Resources.IDocFilePathNameMissing;
                case SAPIDocFileDbConnectionStringBuilder.SAPIDocFileDbConnectionStringErrorCode.ParserFilePathNameMissing:
                    return Resources.ParserFilePathNameMissing;
                case SAPIDocFileDbConnectionStringBuilder.SAPIDocFileDbConnectionStringErrorCode.Unknown:
                default:
                    return Resources.UnknownError;
            }

        }
    }
}
