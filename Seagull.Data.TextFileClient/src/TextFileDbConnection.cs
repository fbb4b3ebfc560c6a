/*
 * Exposes a delimited or fixed-width text file as a read-only ADO.NET connection that parses the
 * file one record at a time. Open validates the connection string, resolves and opens the file,
 * and reads a registry flag that selects the legacy quote handling. It then skips the configured
 * leading lines, buffers the first record and builds the schema table from it, moving past that
 * record when it is a header. NextLine refills _bufferedFields, which callers read through
 * FieldCount and GetField; the parse helpers all share the _index cursor into
 * LineReader.BufferedLine and may pull further physical lines into one record. Column names and
 * types come from the header, from LastKnownFieldList or from generated names, and Open must
 * succeed before NextLine or GetField are used, since LineReader is null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;

using Seagull.Data.ClientBase;
using Seagull.Data.Core;
using Seagull.Framework.Logging;
using Seagull.Data.TextFileClient.Properties;
using Seagull.Framework.Utility;

using Microsoft.Win32;

namespace Seagull.Data.TextFileClient
{
    /// <summary>
    /// Also serves as IFieldTypeProvider, answering field types from LastKnownFieldList rather than
    /// from the file contents.
    /// </summary>
    public class TextFileDbConnection : DbConnection, IFieldTypeProvider
    {
        /// <summary>
        /// Column names of the schema table built by ConstructSchema; SizeColumnName is added only
        /// when fixed field widths are configured.
        /// </summary>
        public const string NameColumnName = "ColumnName";
        public const string SizeColumnName = "ColumnSize";
        public const string DataTypeColumnName = "DataType";
        public TextFileDbConnection()
        {
            // A new connection is Closed and has no LineReader, so EndOfFile is true until Open
            // succeeds.
            _connectionState = ConnectionState.Closed;
        }

        /// <summary>
        /// Stores the connection string and provider parameters in their builders;
        /// lastKnownFieldList may be null, which makes GetFieldType return null and leaves schema
        /// names generated.
        /// </summary>
        public TextFileDbConnection(string connectionString, string providerParameters, List<FieldData> lastKnownFieldList)
            : this()
        {
            ConnectionString = connectionString;
            ProviderParametersString = providerParameters;
            LastKnownFieldList = lastKnownFieldList;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // A text file is only read, so there is nothing to commit or roll back
            throw new NotSupportedException();
        }

        /// <summary>
        /// Does nothing: the connection reads the one file named in the connection string.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
        }

        protected override DbCommand CreateDbCommand()
        {
            // Returns a new TextFileDbCommand; this method does not attach this connection to it.
            return new TextFileDbCommand();
        }

        public override void Open()
        {
            // Declared outside the try so the NotSupportedException handler can put the path into
            // its message; it stays empty if validation fails first.
            string pathName = string.Empty;
            try
            {
                // Reset first so a code left over from an earlier failed Open is not reported.
                this.ConnectionStringErrorCode = TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.None;
                if (!this._connectionStringBuilder.IsConnectionStringValid())
                {
                    this.ConnectionStringErrorCode = _connectionStringBuilder.ConnectionStringErrorCode;
                    Close();

                    // This throw is caught by the general handler below, which copies the message
                    // into FileOpenErrorMessage, closes again and rethrows a new Exception
                    // carrying the same text.
                    throw new Exception(this.GetConnectionErrorString());
                }

                pathName = _connectionStringBuilder.PathName;
                var enc = _connectionStringBuilder.Encoder;
                string filePath = _connectionStringBuilder.FileDirPath;
                // A path that does not exist as given is retried relative to FileDirPath, e.g.
                // FileDirPath dir and PathName a.csv give dir, separator, a.csv; if that is
                // missing too the original path is kept and the FileStream below throws.
                if (!String.IsNullOrWhiteSpace(filePath) && !File.Exists(pathName))
                {
                    var newPath = filePath + System.IO.Path.DirectorySeparatorChar + pathName;
                    if (File.Exists(newPath))
                        pathName = newPath;
                }

                // FileShare.Read lets other processes read the file but not write it while it is
                // open; the StreamReader's byte order mark detection can override enc when the
                // file starts with one.
                FileStream fs = new FileStream(pathName, FileMode.Open, FileAccess.Read, FileShare.Read);
                LineReader = new LineReader(new StreamReader(fs, enc, true), false);

                // Marked Open before the schema is read, so a failure after this point goes
                // through Close, which sets the state back to Closed.
                _connectionState = ConnectionState.Open;

                // The registry flag only ever switches the legacy quote algorithm on; a missing
                // key, a missing value or any value other than Yes in any case leaves
                // _useLegacyAlgorithm unchanged.
                using (var regReader = RegistryUtility.OpenKeyReadOnly(
                    LegacyCSVRootPath, LegacyCSVRegistryPath))
                {
                    if (regReader != null)
                    {
                        string legacyAlgorithm = "";
                        if (RegistryUtility.LoadString(regReader,
                            LegacyCSVFlagName, ref legacyAlgorithm))
                        {
                            if (legacyAlgorithm.Equals("Yes", StringComparison.InvariantCultureIgnoreCase))
                                _useLegacyAlgorithm = true;
                        }
                    }
                }
            }
            catch (NotSupportedException nsEx)
            {
                // A NotSupportedException from FileStream is reported with the resolved path and
                // the framework message formatted into the FilePathNotSupported resource.
                this.FileOpenErrorMessage = string.Format(Resources.FilePathNotSupported, pathName, nsEx.Message);
                Close();
                throw new Exception(this.FileOpenErrorMessage);
            }
            catch (Exception ex)
            {
                // Every other failure, including the validation error thrown above, is wrapped in
                // a plain Exception after the reader is closed; the original exception is not kept
                // as InnerException.
                this.FileOpenErrorMessage = ex.Message;
                Close();
                throw new Exception(this.FileOpenErrorMessage);
            }

            // LineReader can record a failure instead of throwing; it is checked here and sent
            // down the same close-and-throw path.
            if (LineReader != null && LineReader.ErrorState)
            {
                this.FileOpenErrorMessage = LineReader.ErrorMessage;
                Close();

                throw new Exception(this.FileOpenErrorMessage);
            }
            // Set before ConstructSchema, which uses it as the schema table's TableName, and
            // exposed through Database.
            _databaseName = System.IO.Path.GetFileNameWithoutExtension(pathName);

            // Process SkipLines
            for (int i = _connectionStringBuilder.SkipLines; i > 0; i--)
            {
                // Raw GetLine calls, so skipped lines are counted physically, blank ones included,
                // and are never parsed.
                LineReader.GetLine();
            }

            // Buffers the first non-empty record; ConstructSchema sizes and names the columns from
            // it, and with a header the NextLine below consumes that record so the cursor stands
            // on the first data record.
            NextLine();
            ConstructSchema();
            if (_connectionStringBuilder.FirstRecordIsHeader)
                NextLine();
        }

        public override void Close()
        {
            // Safe to call more than once; afterwards LineReader is null, so EndOfFile is true and
            // FieldCount returns -1.
            if (LineReader != null)
            {
                LineReader.Close();
                LineReader.Dispose();
                LineReader = null;
            }
            _connectionState = ConnectionState.Closed;
        }

        public override DataTable GetSchema()
        {
            // Returns the table built by ConstructSchema, one row per column; before the first
            // Open it is an empty table.
            return _dataTable;
        }

        public override DataTable GetSchema(string collectionName)
        {
            // The collection name is ignored and the same schema table is returned.
            return _dataTable;
        }

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            // Only this overload defers to the base DbConnection implementation.
            return base.GetSchema(collectionName, restrictionValues);
        }


        public bool IsStringField(string fieldName)
        {
            // A field whose type is unknown, because nothing in LastKnownFieldList matches, counts
            // as a string; otherwise the full type names are compared.
            Type fieldType = GetFieldType(fieldName);
            if (fieldType == null)
                return true;

            Type stringType = typeof(string);
            return stringType.FullName == fieldType.FullName;
        }


        /// <summary>
        /// Implementation of IFieldTypeProvider
        /// </summary>
        public Type GetFieldType(string fieldName)
        {
            // Resolves the name through FuzzyFindLastKnownField and returns null when nothing
            // matches, so callers must handle a null type.
            var field = FuzzyFindLastKnownField(fieldName);
            if (field == null)
                return null;
            return field.FieldType;
        }

        /// <summary>
        /// Prefers an exact name match; failing that it returns the first entry whose name ends
        /// with fieldName, so with no entry named Name a request for Name returns an entry called
        /// FirstName if that comes first. A null or empty list or a blank name is logged and gives
        /// null.
        /// </summary>
        FieldData FuzzyFindLastKnownField(string fieldName)
        {
            var lastKnownFieldList = this.LastKnownFieldList;

            if (lastKnownFieldList == null || lastKnownFieldList.Count == 0)
            {
                _log.Error("LastKnownSchema is NULL or empty.");
                return null;
            }

            if (String.IsNullOrWhiteSpace(fieldName))
            {
                _log.Error("fieldName is null or empty");
                return null;
            }

            var exactMatch = lastKnownFieldList.FirstOrDefault(search => search.Name == fieldName);
            if (exactMatch != null)
                return exactMatch;

            foreach (var fieldData in lastKnownFieldList)
            {
                if (fieldData.Name.EndsWith(fieldName))
                    return fieldData;
            }
            return null;
        }

        internal void NextLine()
        {
            // Clears the previous record, then reads physical lines until one is non-empty or the
            // file ends, and parses it; parsing may pull in more lines, e.g. for a quoted field
            // spanning a line break, and an empty line at end of file buffers no fields.
            _bufferedFields.Clear();

            do
            {
                LineReader.GetLine();
            } while (LineReader.BufferedLine.Length == 0 && !LineReader.AtEOF);

            this.UpdateBufferedFields();
        }

        /// <summary>
        /// Returns -1 if we are at end of file
        /// otherwise number of fields buffered
        /// </summary>
        internal int FieldCount
        {
            get
            {
                // Returns -1 whenever EndOfFile is true, even if fields are still buffered;
                // ConstructSchema takes MaxFieldCount from this, and a value below 1 gives a
                // schema with no rows.
                if (this.EndOfFile)
                    return -1;

                return _bufferedFields.Count;
            }
        }

        internal string GetField(int index)
        {
            // Out-of-range indexes, negative ones included, return null rather than throwing.
            if (index >= 0 && index < _bufferedFields.Count)
                return _bufferedFields[index];

            return null;
        }

        void UpdateBufferedFields()
        {
            // Resets the per-record %BTW% tracking and the cursor, then dispatches on the
            // configured delimitation; each branch loops its field parser until it reports the end
            // of the line, and the outer while repeats while unread characters remain.
            _gotCommanderRecordFlag = -1;
            _index = 0;
            while (_index < LineReader.BufferedLine.Length)
            {
                bool done;
                switch (_connectionStringBuilder.Delimitation)
                {
                    case DelimitationType.MixedQuoteComma:

                        // Leading white space and blank physical lines before the first field are
                        // skipped, which can move to a following line; true here means the file
                        // ended with nothing to parse.
                        if (SkipWhiteSpace(skipEOL: true, skipTab: true))
                            return;

                        // Parse fields
                        do
                        {
                            // Inside the record only spaces and tabs are skipped, never the line
                            // end, so this call returns false and the length check below is what
                            // ends the record.
                            if (SkipWhiteSpace(skipEOL: false, skipTab: true))
                                return;

                            if (_index >= LineReader.BufferedLine.Length)
                                return;
                            char ch = LineReader.BufferedLine[_index];

                            // The field's first non-blank character picks the parser: a quote goes
                            // to the quoted parser, anything else is read as a plain
                            // comma-separated field.
                            if (IsQuote(ch))
                                done = this.BufferQuoteAndCommaField();
                            else
                                done = this.BufferDelimitedField(',');
                        } while (! done);
                        break;

                    case DelimitationType.QuoteComma:
                        if (SkipWhiteSpace(skipEOL: true, skipTab: true))
                            return;

                        // Parse fields
                        do
                        {
                            // Every field goes through the quoted parser, which also reads
                            // unquoted fields up to the next comma.
                            done = this.BufferQuoteAndCommaField();
                        } while (! done);

                        break;

                    case DelimitationType.Comma:
                        if (SkipWhiteSpace(skipEOL: true, skipTab: true))
                            return;

                        // Parse fields
                        do
                        {
                            done = this.BufferDelimitedField(',');
                        } while (! done);

                        break;

                    case DelimitationType.Tab:
                        // Tabs are not skipped here because with tab delimitation a leading tab
                        // marks an empty first field, which BufferDelimitedField adds as an empty
                        // string.
                        if (SkipWhiteSpace(skipEOL: true, skipTab: false))
                            return;

                        // Parse fields
                        do
                        {
                            done = this.BufferDelimitedField('\t');
                        } while (! done);
                        break;

                    case DelimitationType.UserDefined:
                        if (SkipWhiteSpace(skipEOL: true, skipTab: true))
                            return;

                        // Parse fields
                        do
                        {
                            // The delimiter character comes from the connection string builder;
                            // leading and trailing white space, tabs included, is stripped from
                            // each field.
                            done = this.BufferDelimitedField(_connectionStringBuilder.Delimiter);
                        } while (! done);

                        break;

                    case DelimitationType.FixedWidth:
                        // Fixed-width records are split by position from FieldWidth, not by any
                        // delimiter.
                        done = this.BufferFixedFields();
                        break;

                    case DelimitationType.Unknown:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Skip white space on the current line
        /// </summary>
        /// <returns>True if hit end of file - always returns False if not skipping EOL</returns>
        bool SkipWhiteSpace(bool skipEOL, bool skipTab)
        {
            // Moves _index past white space on the buffered line; with skipEOL a fully blank line
            // is replaced by the next physical line and scanning restarts at index 0, and with
            // skipTab false a tab stops the scan like any other character.
            while (true)
            {
                // Found an actual end of line(one that was physically there)
                if (_index >= LineReader.BufferedLine.Length)
                {
                    if (!skipEOL)
                        return false;

                    if (LineReader.AtEOF)
                        return true;

                    LineReader.GetLine();
                    _index = 0;
                    continue;
                }

                char ch = LineReader.BufferedLine[_index];
                if (Char.IsWhiteSpace(ch) && (skipTab || ch != '\t'))
                {
                    ++_index;
                    continue;
                }
                break;
            }

            return false;		// didn't hit EOF
        }

        bool IsQuote(char ch)
        {
            // QuoteTypeDouble selects the one quote character recognised; the other is treated as
            // ordinary text.
            if (_connectionStringBuilder.QuoteTypeDouble)
                return ch == '\"';
            else
                return ch == '\'';
        }
        /// <summary>
        /// Parses one field in quoted mode and advances _index past its closing quote and comma.
        /// Returns true once end of line is reached outside a quoted field. A quoted field may run onto
        /// following physical lines through AppendNextLine.
        /// </summary>
        bool BufferQuoteAndCommaField()
        {
            // Already at the line end: no field is left, so the caller's loop stops.
            if (_index >= LineReader.BufferedLine.Length)
                return true;

            int start = _index;
            int end = -1;

            // State1 tracks where the scan is relative to this field's quotes; State2 classifies
            // the current character, with ItemEol standing for the end of the buffered line.
            State1 state1 = State1.Start;

            while (true)
            {
                State2 state2;
                char ch;

                if (_index >= LineReader.BufferedLine.Length)
                {
                    state2 = State2.ItemEol;
                    ch = '\0';
                }
                else
                {
                    // _index is advanced before the character is classified, so in the cases below
                    // _index - 1 is the position of ch.
                    ch = LineReader.BufferedLine[_index++];

                    if (IsQuote(ch))
                        state2 = State2.ItemQuote;
                    else if (ch == ',')
                        state2 = State2.ItemComma;
                    else if (Char.IsWhiteSpace(ch))
                        state2 = State2.ItemSpace;
                    else
                        state2 = State2.ItemOther;
                }

                switch (state1)
                {
                    case State1.Start:

                        switch (state2)
                        {
                            // An unquoted last field ends at the end of the line.
                            case State2.ItemEol:
                                // For the line a,bc the second call starts at 2 and adds bc here;
                                // after a final comma _index equals start, so no empty trailing
                                // field is added.
                                if (_index > start)
                                    this._bufferedFields.Add(LineReader.BufferedLine.Substring(start, _index - start));
                                return true;		// no more fields

                            // The field restarts after the quote, so unquoted text in front of it
                            // is dropped: x"ab", yields ab.
                            case State2.ItemQuote:
                                state1 = State1.GotFirstQuote;
                                start = _index;
                                continue;

                            // An unquoted field that ends at a comma is kept without the comma,
                            // which _index has already passed. Leading spaces are kept.
                            case State2.ItemComma:
                                // For a,b the first call adds Substring(0, 1), which is a, and
                                // leaves _index at 2; for a,,b the second call adds an empty
                                // string.
                                this._bufferedFields.Add(LineReader.BufferedLine.Substring(start, (_index - 1 - start)));

                                return false;

                            case State2.ItemSpace:
                                continue;

                            case State2.ItemOther:
                                // Track whether the unquoted text spells %BTW%
                                // (-1 nothing yet, 0..3 partial match, 4 found, -2 no match)
                                if (this._gotCommanderRecordFlag == -2 || this._gotCommanderRecordFlag == 4)
                                    continue;
                                // The characters %, B, T, W, % move the flag from -1 through 0, 1,
                                // 2, 3 to 4; any mismatch sets -2, which lasts for the rest of the
                                // record because only UpdateBufferedFields resets it, and spaces
                                // are ItemSpace so they do not break the match.
                                if (ch == "%BTW%"[this._gotCommanderRecordFlag + 1])
                                    ++this._gotCommanderRecordFlag;
                                else
                                    this._gotCommanderRecordFlag = -2;
                                continue;

                            default:
                                continue;
                        }

                    case State1.GotFirstQuote:

                        switch (state2)
                        {
                            case State2.ItemEol:
                                {
                                    // An unclosed quote at the line end continues on the next
                                    // physical line appended to BufferedLine, and scanning resumes
                                    // at the same _index; if nothing can be appended the call
                                    // returns false without adding a field, and the caller's next
                                    // step finds _index at the line end, so the unclosed field is
                                    // not buffered.
                                    if (LineReader.AppendNextLine())
                                        continue;
                                    else
                                        return false;
                                }
                            case State2.ItemQuote:
                                {
                                    // In the legacy algorithm every quote in this state closes the
                                    // field; a doubled quote is then handled by GotLastQuote and
                                    // the Replace below.
                                    if (!_useLegacyAlgorithm)
                                    {
                                        // In the non-legacy algorithm a quote followed at once by
                                        // another quote is taken as an embedded quote. Both are
                                        // passed and scanning stays inside the field.
                                        if (_index < LineReader.BufferedLine.Length)
                                        {
                                            // A run of quotes is valid as long as there
                                            // is an even number of quotes in the run. For example:
                                            // 3" screws
                                            //
                                            // is an error, we will assume "3"" screws" was the
                                            // desired string.
                                            //
                                            // They cannot have an embedded comma at this point 
                                            // (since we found quotes before hitting
                                            // the comma); therefore, we don't have to
                                            // test for a valid colum delimiter.
                                            char c = LineReader.BufferedLine[_index];
                                            if (IsQuote(c))
                                            {
                                                ++_index;
                                                continue;
                                            }
                                        }
                                    }
                                    // end marks the closing quote; the field stays open to a later
                                    // quote or text until a comma or the line end completes it.
                                    state1 = State1.GotLastQuote;
                                    end = (_index - 1);

                                    continue;
                                }
                            default:
                                continue;
                        }

                    case State1.GotLastQuote:
                        {
                            if (_index >= LineReader.BufferedLine.Length)
                                state2 = State2.ItemEol;

                            switch (state2)
                            {
                                case State2.ItemEol:
                                    break;
                                case State2.ItemQuote:
                                    // A further quote after the closing one moves end onto it,
                                    // e.g. in legacy mode "ab"",x gives start 1 and end 4, so the
                                    // field is ab".
                                    end = (_index - 1);
                                    continue;
                                case State2.ItemComma:
                                    break;
                                case State2.ItemSpace:
                                    // Spaces after the closing quote are ignored, so they never
                                    // reach the field text.
                                    continue;
                                case State2.ItemOther:
                                    // Text after a closing quote normally reopens the quoted
                                    // section, e.g. "a"b,c continues past the comma up to the next
                                    // quote; once the record has spelled %BTW%, such text is
                                    // ignored instead and the field ends at the next comma or line
                                    // end.
                                    if (this._gotCommanderRecordFlag == 4)
                                        continue;
                                    state1 = State1.GotFirstQuote;
                                    end = -1;											// didn't get it yet
                                    continue;

                                default:
                                    continue;
                            }

                            // field complete: leave the switch, then the while loop
                            break;
                        }


                    default:
                        continue;
                }
                // Reached only from GotLastQuote, when a comma or the line end completes the
                // field.
                break;
            }

            // start is just after the opening quote and end at the closing one; in non-legacy mode
            // "a""b", gives start 1 and end 5, the Substring a""b, and the Replace turns it into
            // a"b.
            string field = LineReader.BufferedLine.Substring(start, (end - start));
            // Only pairs of the active quote character are collapsed.
            string quote = _connectionStringBuilder.QuoteTypeDouble ? "\"" : "'";
            field = field.Replace(quote + quote, quote);		// a pair of quotes, form one quote instead

            this._bufferedFields.Add(field);

            return false;
        }

        bool BufferDelimitedField(char delimiter)
        {
            // Reads one field up to delimiter or the line end, with end trailing the last
            // non-white character so both ends are trimmed; true means no field is left, so a,b,
            // yields two fields while a,,b yields a, an empty field and b.
            if (_index >= LineReader.BufferedLine.Length)
                return true;

            // Here we assume that it is ok to strip off trailing and leading white space (where white space includes tab)
            // unless the delimiter is tab
            if (SkipWhiteSpace(skipEOL: false, skipTab: delimiter != '\t'))
                return true;

            int start = _index;
            int end = _index;

            while (true)
            {
                char ch;

                if (_index >= LineReader.BufferedLine.Length)	// at EOL, so EOF or EOL delimiter
                {
                    // No text since the last delimiter, so a trailing delimiter or trailing white
                    // space adds no empty field.
                    if (end == start)
                        return true;				// at EOF so no more fields

                    // Treating the line end as a delimiter lets the branch below add the last
                    // field.
                    ch = delimiter;		// at EOL so behave as if hit the EOL delimiter
                }
                else
                    ch = LineReader.BufferedLine[_index++];

                if (ch == delimiter)
                {
                    this._bufferedFields.Add(LineReader.BufferedLine.Substring(start, (end - start)));
                    return false;
                }
                else if (! Char.IsWhiteSpace(ch))
                    end = _index;
            }
        }
        /// <summary>
        /// Consumes FieldWidth[i] characters per configured width and adds each trimmed; a line
        /// ending inside a field yields a shorter field, and one ending before a field starts
        /// returns true, so later widths add nothing. Widths 3 and 4 over the line ab cdef give ab
        /// and cdef.
        /// </summary>
        bool BufferFixedFields()
        {
            // Returns false at the line end; the caller's while condition then ends the record.
            if (_index >= LineReader.BufferedLine.Length)
                return false;

            if (this.EndOfFile)             // no more data to process
                return true;

            List<int> list = _connectionStringBuilder.FieldWidth;
            int n = list.Count;
            for (int i = 0; i < n; ++i)		// foreach fixed width field
            {
                int fieldCount = 0;
                bool doBreak = false;
                int width = list[i];
                int lineIndex = _index;
                do
                {
                    if (_index >= LineReader.BufferedLine.Length)
                    {
                        if (fieldCount == 0)
                            return true;		// hit the end of the physical line
                        else
                            doBreak = true;		// hit end of the buffered line, so done parsing fields
                    }
                    else
                        ++_index;	// everything is valid, so we don't need the value

                    if (! doBreak)
                    {
                        if (++fieldCount == width)
                            doBreak = true;
                    }
                } while (! doBreak);

                string s = LineReader.BufferedLine.Substring(lineIndex, fieldCount);
                if (s == null)
                    s = " ";
                this._bufferedFields.Add(s.Trim());
            }
            return false;
        }
        /// <summary>
        /// Builds the schema table from the buffered first record: without a header the column
        /// count is the larger of that record's field count and the configured FieldCount, with a
        /// header the header alone decides it.
        /// </summary>
        void ConstructSchema()
        {
            MaxFieldCount = this.FieldCount;
            var fieldCount = _connectionStringBuilder.FieldCount;
            if (!_connectionStringBuilder.FirstRecordIsHeader)
                MaxFieldCount = Math.Max(this.FieldCount, fieldCount);

            _dataTable.Rows.Clear();
            _dataTable.Columns.Clear();
            _dataTable.Columns.Add(new DataColumn(NameColumnName, typeof(string)));
            // The DataType column holds each column's CLR type as a System.Type value.
            _dataTable.Columns.Add(new DataColumn(DataTypeColumnName, Type.GetType("System.Type")));
            List<int> fixedWidthList = _connectionStringBuilder.FieldWidth;
            if (fixedWidthList != null && fixedWidthList.Count > 0)
                _dataTable.Columns.Add(new DataColumn(SizeColumnName, typeof(int)));

            List<object> objectList = new List<object>();

            // One schema row per column, with i counted from 1 to match the generated names Field
            // 1, Field 2 and so on.
            for (int i = 1; i <= MaxFieldCount; ++i)
            {
                string columnName;
                objectList.Clear();
                if (_connectionStringBuilder.FirstRecordIsHeader)
                {
                    // Every header cell up to MaxFieldCount must be non-blank; a blank name closes
                    // the connection and makes Open throw with FieldNameMissing.
                    if ((i > _bufferedFields.Count) || string.IsNullOrWhiteSpace(_bufferedFields[i - 1]))
                    {
                        this.FileOpenErrorMessage = Resources.FieldNameMissing;
                        Close();

                        throw new Exception(this.FileOpenErrorMessage);
                    }
                    columnName = _bufferedFields[i - 1];
                }
                else if (LastKnownFieldList != null && i <= LastKnownFieldList.Count)
                {
                    // Without a header, names are taken by position from LastKnownFieldList, using
                    // the ColumnName parsed from each bracketed name.
                    columnName = DatabaseParser.ParseBracketedFieldName(LastKnownFieldList[i - 1].Name).ColumnName;
                }
                else if (_connectionStringBuilder.LegacyDefaultFieldNames && i <= 9)
                {
                    // Legacy names use two spaces for i up to 9, so Field  3 has the same length,
                    // 8 characters, as Field 10.
                    columnName = "Field  " + i.ToString();
                }
                else
                {
                    columnName = "Field " + i.ToString();
                }
                objectList.Add(columnName);

                int found = -1;
                if (LastKnownFieldList != null)
                {
                    // Types are matched by parsed name, not by position, so a header column gets a
                    // known type when any LastKnownFieldList entry has the same column name; the
                    // comparison is case-sensitive.
                    found = LastKnownFieldList.FindIndex(
                        fieldData => (DatabaseParser.ParseBracketedFieldName(fieldData.Name).ColumnName == columnName));
                }
                if (found != -1)
                {
                    objectList.Add(ClientFieldTypeHelper.TypeFromName(LastKnownFieldList[found].ShortTypeName));
                }
                else
                {
                    // Columns without a matching known field default to string.
                    objectList.Add(typeof(string));
                }
                // Sizes are added by position only for columns that have a configured width.
                if (fixedWidthList != null && i <= fixedWidthList.Count)
                {
                    objectList.Add(fixedWidthList[i - 1]);
                }
                _dataTable.Rows.Add(objectList.ToArray());
            }
            _dataTable.TableName = _databaseName;
        }

        /// <summary>
        /// Maps the builder's validation code to a localized resource message; None, Unknown and
        /// any unlisted code all give UnknownError.
        /// </summary>
        string GetConnectionErrorString()
        {
            switch (ConnectionStringErrorCode)
            {
                case TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.CodePageMissing:
                    return Resources.CodePageMissing;
                case TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.DelimitationMissing:
                    return Resources.DelimitationMissing;
                case TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.DelimitationUnknown:
                    return Resources.DelimitationValueUnknown;
                case TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.FieldWidthListMissing:
                    return Resources.FieldWidthMissing;
                case TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.FirstRecordIsHeaderMissing:
                    return Resources.FirstRecordIsHeaderMissing;
                case TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.PathNameMissing:
                    return Resources.PathNameMissing;
                case TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.UserDefinedDelimiterMissing:
                    return Resources.DelimiterMissing;
                case TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.Unknown:
                default:
                    return Resources.UnknownError;
            }
        }

        /// <summary>
        /// Position within the current quoted-comma field: before any quote, inside quotes, or
        /// after a closing quote.
        /// </summary>
        private enum State1
        {
            Start = 0,
            GotFirstQuote,
            GotLastQuote
        }
        /// <summary>
        /// Class of the character just read: line end, active quote character, comma, other white
        /// space, or anything else.
        /// </summary>
        enum State2
        {
            ItemEol = 0,
            ItemQuote,
            ItemComma,
            ItemSpace,
            ItemOther
        }
        /// <summary>
        /// Arguments Open passes to RegistryUtility to find the legacy CSV flag.
        /// </summary>
        const string LegacyCSVRootPath = @"Software\Seagull Scientific\BarTender";
        const string LegacyCSVRegistryPath = "Root:General";
        const string LegacyCSVFlagName = "Use Legacy CSV Algorithm";

        /// <summary>
        /// Per-record progress of matching %BTW% in unquoted text: -1 nothing yet, 0 to 3 partial,
        /// 4 complete, -2 failed.
        /// </summary>
        int _gotCommanderRecordFlag;
        /// <summary>
        /// Set only by Open from the registry; decides whether a doubled quote inside a quoted
        /// field stays in the field or closes it.
        /// </summary>
        bool _useLegacyAlgorithm = false;
        /// <summary>
        /// Cursor into LineReader.BufferedLine shared by every parse helper; reset to 0 per record
        /// and whenever SkipWhiteSpace fetches a new line.
        /// </summary>
        int _index = 0;
        /// <summary>
        /// Fields of the current record, cleared by NextLine and filled by the parse helpers.
        /// </summary>
        List<string> _bufferedFields = new List<string>();
        string _databaseName;
        /// <summary>
        /// Schema table reused across Opens; ConstructSchema clears its rows and columns before
        /// rebuilding it.
        /// </summary>
        DataTable _dataTable = new DataTable();
        ConnectionState _connectionState;
        const string PathSeparator = ".";
        static Log _log = new Log();
        #region Connection String Data
        /// <summary>
        /// Holds the parsed connection string; Open validates it and reads path, encoding, skip
        /// count, delimitation, widths and header settings from it.
        /// </summary>
        TextFileDbConnectionStringBuilder _connectionStringBuilder = new TextFileDbConnectionStringBuilder();
        public override string ConnectionString
        {
            get
            {
                // Stored and returned through the builder; nothing is validated until Open.
                return this._connectionStringBuilder.ConnectionString;
            }
            set
            {
                this._connectionStringBuilder.ConnectionString = value;
            }
        }
        /// <summary>
        /// Public field reset by Open and set from the builder when validation fails;
        /// GetConnectionErrorString maps it to a message.
        /// </summary>
        public TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode ConnectionStringErrorCode = TextFileDbConnectionStringBuilder.TextFileDbConnectionStringErrorCode.None;
        #endregion

        /// <summary>
        /// Provider parameters are parsed by their own builder; only CaseSensitiveQuery is read
        /// from it here.
        /// </summary>
        TextFileProviderParametersStringBuilder _providerParametersStringBuilder = new TextFileProviderParametersStringBuilder(string.Empty);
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


        public bool CaseSensitiveQuery
        {
            get
            {
                return _providerParametersStringBuilder.CaseSensitiveQuery;
            }
        }

        /// <summary>
        /// Null until Open sets it to the file name without extension.
        /// </summary>
        public override string Database { get { return _databaseName; } }
        public override string DataSource { get { return string.Empty;} }
        public override string ServerVersion { get { return "1"; } }
        public override ConnectionState State { get { return _connectionState; } }

        /// <summary>
        /// Message of the last Open failure; a later successful Open does not clear it.
        /// </summary>
        public string FileOpenErrorMessage { get; private set; }

        public bool EndOfFile
        {
            get
            {
                return (LineReader == null || LineReader.AtEOF);
            }
        }

        /// <summary>
        /// Column count chosen by ConstructSchema; it can be -1 when FieldCount was -1 and no
        /// larger configured FieldCount applied.
        /// </summary>
        public int MaxFieldCount { get; private set; }
        LineReader LineReader { get; set; }

        /// <summary>
        /// Fields known from an earlier schema, supplied by the constructor; may be null, which
        /// GetFieldType and ConstructSchema both handle.
        /// </summary>
        private List<FieldData> LastKnownFieldList { get; set; }
    }
}
