/*
 * Wraps one or more DatabaseRecordSet objects, built from an XML setup string, and presents them
 * to callers as a single table of rows and columns. With one inner recordset most calls pass
 * straight through to it. With several, the constructor builds a list of join levels, and Read
 * walks the recordsets as nested loops, advancing the innermost one and testing its join value
 * against the outer one with CompareData until every level matches. Columns are addressed either
 * by an absolute index that runs across all recordsets in order, or by a FieldKey that pairs a
 * recordset index with a column inside it. Errors are stored rather than thrown, and the error
 * properties fall back to the first error any inner recordset reports.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Seagull.Data.Core;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;

namespace Seagull.Data
{
	/// <summary>
	/// Record numbers are zero-based. CurrentRecordNumber is -1 before the first row and goes up by
	/// one on each successful Read, on both the single and the joined path. GetSchema, ReadNextRow
	/// and ToDataSet build on FindField, GetString and Read to copy rows into DataTable objects as
	/// strings.
	/// </summary>
	public class RecordSet
	{
		/// <summary>
		/// -1 means the row count is not yet known. On the joined path it is set only when
		/// GoToLastRecord or GoToRecord reads past the end. The single-recordset path ignores it
		/// and asks the inner recordset instead.
		/// </summary>
		private int _numRecords = -1;
		/// <summary>
		/// The order of this list matters: an item's index is the DatabaseNumber used in FieldKey,
		/// and absolute column numbers count through these recordsets in list order.
		/// </summary>
		private List<DatabaseRecordSet> _databaseRecordSets = new List<DatabaseRecordSet>();
		/// <summary>
		/// Holds errors raised at this level: deserialization, connection lookup, recordset
		/// creation and exceptions caught in Read. ErrorMessage checks this first and only then
		/// looks at the inner recordsets.
		/// </summary>
		private string _errorMessage;
		private DatabaseErrorCode _errorCode;
        private static Framework.Logging.Log _log = new Framework.Logging.Log();
        /// <summary>
        /// One entry per join level, filled by MultiRecordSetJoinDataConverter only when more than
        /// one recordset exists. Entry 0's LeftRecordSet acts as the outermost loop in Read, and
        /// each entry's RightRecordSet is nested inside the one before it.
        /// </summary>
        private List<MultiDatabaseJoinRowInfo> _multiDatabaseJoinRowInfoList;
        /// <summary>
        /// Collects extra error lines passed to the join converter; read back one at a time through
        /// GetAdditionalErrorText.
        /// </summary>
        private List<string> _additionalErrorText = new List<string>();

        /// <summary>
        /// Set to -1 by the constructor, and reset to -1 by GoToRecord before it replays the join
        /// from the start.
        /// </summary>
        public int CurrentRecordNumber { get; private set; }

        /// <summary>
        /// The alias members share underlying values with the first two, so ReadOnFirstUse equals
        /// ForwardReadOnly and ReadOnStart equals RandomRead in any comparison or switch.
        /// </summary>
        public enum DatabaseReadMethod
		{
			ForwardReadOnly,
			RandomRead,
			// Names the integration engine (023) uses.
			ReadOnFirstUse = ForwardReadOnly,
			ReadOnStart = RandomRead
		}

		/// <summary>
		/// AllFields is zero, so it applies no filter. BlobOnly and NonBlobOnly keep only matching
		/// fields. Setting both lets every field pass, because each field then satisfies its own
		/// mask.
		/// </summary>
		[Flags]
		public enum GetFieldOption
		{
			AllFields     = 0,
			BlobOnly      = 0x01,
			NonBlobOnly   = 0x02,
            IncludeUseLastField = 0x04,
            Sort          = 0x08
		}

		/// <summary>
		/// When construction fails (bad XML, missing connection, recordset error), the error is
		/// stored and the recordset list may be empty or partly filled. Callers should check
		/// HasError before reading.
		/// </summary>
		public RecordSet(string xmlConfiguration, RecordSetOptions recordSetOptions)
		{
		    // The default path is written back into the caller's options object, so it stays set
		    // on that object after this constructor returns.
		    if (recordSetOptions.DatabaseConnectionsPath == null)
		    {
		        Librarian.LocationSetup.LocationManager locationManager = new Librarian.LocationSetup.DotNetLocationManager();
		        recordSetOptions.DatabaseConnectionsPath = locationManager.GetLocation("BarTender", "Database Connections");
            }

			// Set before deserialization so that a RecordSet whose XML fails to parse still
			// reports "no current row".
			CurrentRecordNumber = -1;

			XmlSerializer xmlSerializer = new XmlSerializer(typeof(DatabaseSetupData));
			DatabaseSetupData databaseSetupData;
			try
			{
                TextReader textReader = new StringReader(xmlConfiguration);
				databaseSetupData = xmlSerializer.Deserialize(textReader) as DatabaseSetupData;
			}
			catch (InvalidOperationException e)
			{
				// XmlSerializer reports malformed input as an InvalidOperationException whose
				// inner exception carries the parse detail. Only that inner message is kept, and
				// construction stops with no recordsets.
				_errorMessage = e.InnerException.Message;
				return;
			}

            // Fills _databaseRecordSets. It may stop early on the first failing sub-recordset,
            // keeping those already created.
            CreateRecordSets(databaseSetupData, databaseSetupData.RecordSets, recordSetOptions);
		    // Join data is only needed when rows must be matched across recordsets. With one
		    // recordset the join list stays null and Read uses the direct path.
		    if (_databaseRecordSets.Count > 1) MultiRecordSetJoinDataConverter.ConvertJoinData(databaseSetupData, _databaseRecordSets, ref _multiDatabaseJoinRowInfoList, ref _errorCode, _additionalErrorText);
		}

		/// <summary>
		/// Passes Close to every inner recordset in list order.
		/// </summary>
		public void Close()
		{
			foreach (DatabaseRecordSet recordset in _databaseRecordSets)
			{
				recordset.Close();
			}
		}

        public void DeleteBlobFiles(int excludeCount)
	    {
        }

		/// <summary>
		/// Public wrapper over the private lookup that packs the recordset index and column index
		/// into a FieldKey. It sets fieldKey to null when the field is not found.
		/// </summary>
		public bool FindField(FieldName fieldName, out FieldKey fieldKey)
		{
			int databaseNumber;
			int fieldNumber;

			if (FindField(fieldName, out databaseNumber, out fieldNumber))
			{
				fieldKey = new FieldKey(databaseNumber, fieldNumber);
				return true;
			}
			fieldKey = null;
			return false;
		}

		/// <summary>
		/// Out-of-range indexes return an empty string instead of throwing, so callers can loop
		/// without checking the count first.
		/// </summary>
		public string GetAdditionalErrorText(int index)
		{
		    if (index < 0 || index >= _additionalErrorText.Count) return string.Empty;
		    return _additionalErrorText[index];
		}

        /// <summary>
        /// Maps an absolute column index to a recordset and a local column. For example, with
        /// recordsets of 3 and 4 columns, column 5 gives recordset 1, local column 2. An index out
        /// of range gives null.
        /// </summary>
        public FieldName GetColumnName(int column)
		{
			if (_databaseRecordSets.Count == 1)
			{
				return _databaseRecordSets[0].GetColumnName(column);
			}

			// With no recordsets there is nothing to map, for example after a failed constructor.
			if (_databaseRecordSets.Count == 0)
			{
				return null;
			}

			int databaseNumber;
			int newcolumn;
			if (GetDatabaseAndColumnFromAbsoluteColumn(column, out databaseNumber, out newcolumn))
			{
				return _databaseRecordSets[databaseNumber].GetColumnName(newcolumn);
			}
			return null;
		}

		/// <summary>
		/// Uses the same absolute-column mapping as GetColumnName. Any index that cannot be mapped,
		/// including every index when no recordsets exist, falls back to DbType.String.
		/// </summary>
		public DbType GetColumnType(int column)
		{
			if (_databaseRecordSets.Count == 1)
			{
				return _databaseRecordSets[0].GetColumnType(column);
			}

			int databaseNumber;
			int newcolumn;
			if (GetDatabaseAndColumnFromAbsoluteColumn(column, out databaseNumber, out newcolumn))
			{
				return _databaseRecordSets[databaseNumber].GetColumnType(newcolumn);
			}
			return DbType.String;
		}

		/// <summary>
		/// Returns every field, unsorted and without "&lt;use last field&gt;" entries.
		/// </summary>
		public List<FieldName> GetFieldNames()
		{
		    GetFieldOption getFieldOption = GetFieldOption.AllFields;
			return GetFieldNames(getFieldOption);
		}

        /// <summary>
        /// The integer is cast straight into GetFieldOption, so 1 adds BlobOnly and 2 adds
        /// NonBlobOnly. For example, getFieldNamesType 1 with includeUseLastField true gives Sort,
        /// BlobOnly and IncludeUseLastField.
        /// </summary>
        public List<FieldName> GetSortedFieldNames(int getFieldNamesType, bool includeUseLastField)
        {
            GetFieldOption getFieldOption = GetFieldOption.Sort | (GetFieldOption) getFieldNamesType;
            if (includeUseLastField) getFieldOption |= GetFieldOption.IncludeUseLastField;
            return GetFieldNames(getFieldOption);
        }

        /// <summary>
        /// Collects column names from every recordset in list order and filters them by blob type.
        /// It notes whether names come from several recordsets or several tables, sorts if asked,
        /// and then slots in one "&lt;use last field&gt;" entry per qualifying recordset. Every
        /// returned name gets a RelevantPart, which controls how much of the name is meant to
        /// matter: recordset, table and column; table and column; or column only.
        /// </summary>
        public List<FieldName> GetFieldNames(GetFieldOption getFieldOptions)
		{
			List<FieldName> fieldNames = new List<FieldName>();
		    List<FieldName> lastFieldNames = null;
            FieldName lastFieldName = null;
            // Two or more recordsets always count as the multi-database case, so table changes are
            // not tracked for them.
            bool hasMultipleDatabases = _databaseRecordSets.Count > 1;
            // Becomes true only when a single recordset returns fields from more than one table.
            bool isMultiTable = false;

            foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
			{
			    bool fieldAdded = false;
                for (int i = 0; i < databaseRecordSet.NumColumns; i++)
				{
					FieldName fieldName = databaseRecordSet.GetColumnName(i);
					// A null name is logged as an assertion and skipped, so the returned list can
					// be shorter than NumColumns.
					if (fieldName == null)
					{
					    _log.Assert("null fieldName");
						continue;
					}
					if ((getFieldOptions & (GetFieldOption.BlobOnly | GetFieldOption.NonBlobOnly)) != 0)
					{
						GetFieldOption isBlobMask =
							(databaseRecordSet.IsFieldBlob(i) ? GetFieldOption.BlobOnly : GetFieldOption.NonBlobOnly);
						// For example, with only BlobOnly set, a non-blob field gets mask
						// NonBlobOnly; the AND gives 0, which does not equal the mask, so the
						// field is skipped.
						if ((getFieldOptions & isBlobMask) != isBlobMask)
						{
							continue;
						}
					}

                    // Compares with the previous field that was kept, not the previous column, so
                    // filtered-out fields do not count toward a table change.
                    if ((lastFieldName != null) && (!hasMultipleDatabases && !isMultiTable) && (fieldName.TableName != lastFieldName.TableName))
                    {
                        isMultiTable = true; // If more than one database recordset or multiple tables in a database recordset, 
                                             // it's more efficient to handle isMultiTable the same as hasMultipleDatabases
                    }

                    fieldNames.Add(fieldName);
                    lastFieldName = fieldName;
				    fieldAdded = true;
				}

                // A placeholder is only added for recordsets that support it and only when the
                // caller asked for it.
                if (databaseRecordSet.SupportUseLastField &&
                    (getFieldOptions & GetFieldOption.IncludeUseLastField) != 0)
                {
                    // The placeholder copies the recordset name, table name and quote characters
                    // of the last field kept from this recordset. If filtering left no fields, no
                    // placeholder is made.
                    if (fieldAdded)
                    {
                        if (lastFieldNames == null) lastFieldNames = new List<FieldName>();
                        FieldName useFieldName = new FieldName(fieldNames[fieldNames.Count - 1].RecordSetName,
                                                               fieldNames[fieldNames.Count - 1].TableName, "<use last field>",
                                                               databaseRecordSet.FieldStartQuoteChar, databaseRecordSet.FieldEndQuoteChar);
                        lastFieldNames.Add(useFieldName);
                    }
                }
            }

            // Do this here instead of in the loop so the sort is to all the recordsets, not just each one
            RelevantFieldNamePart relevantPart;
            // Sorting happens once, after all recordsets are collected, so names from different
            // recordsets are ordered together rather than within each recordset.
            if (hasMultipleDatabases)
            {
                relevantPart = RelevantFieldNamePart.RecordSetDotColumnName;

                if ((getFieldOptions & GetFieldOption.Sort) != 0)
                {
                    // Orders by recordset name, then table, then column, so fields from the same
                    // recordset and table stay together.
                    fieldNames.Sort(delegate(FieldName fn1, FieldName fn2)
                    {
                        int compareResult = fn1.RecordSetName.CompareTo(fn2.RecordSetName);
                        if (compareResult != 0) return compareResult;

                        compareResult = fn1.TableName.CompareTo(fn2.TableName);
                        if (compareResult != 0) return compareResult;

                        return fn1.ColumnName.CompareTo(fn2.ColumnName);
                    });
                }
            }
            else if (isMultiTable)
            {
                relevantPart = RelevantFieldNamePart.TableDotColumnName;

                if ((getFieldOptions & GetFieldOption.Sort) != 0)
                {
                    // Orders by table first, so each table's columns form one contiguous run.
                    fieldNames.Sort(delegate(FieldName fn1, FieldName fn2)
                    {
                        int compareResult = fn1.TableName.CompareTo(fn2.TableName);
                        if (compareResult != 0) return compareResult;

                        return fn1.ColumnName.CompareTo(fn2.ColumnName);
                    });
                }
            }
            else
            {
                relevantPart = RelevantFieldNamePart.ColumnName;

                if ((getFieldOptions & GetFieldOption.Sort) != 0)
                {
                    // Orders by column name alone, since table and recordset do not vary here.
                    fieldNames.Sort(delegate(FieldName fn1, FieldName fn2)
                    {
                        return fn1.ColumnName.CompareTo(fn2.ColumnName);
                    });
                }
            }

            // Handle appending lastFieldNames after the sort, because can have multiple "<use last field>" in a database and sort would break them up
            if ((lastFieldNames != null) && (lastFieldNames.Count > 0))
            {
                // Each placeholder is inserted right after the last field, searching from the end,
                // with the same recordset and table. With fields A.t.x, A.t.y, B.u.z and a
                // placeholder for A.t, the result is A.t.x, A.t.y, placeholder, B.u.z. A
                // placeholder with no matching field is left out.
                foreach (FieldName useFieldName in lastFieldNames)
                {
                    for (int i = fieldNames.Count - 1; i >= 0; i--)
                    {
                        FieldName fieldName = fieldNames[i];
                        if ((fieldName.RecordSetName == useFieldName.RecordSetName) && (fieldName.TableName == useFieldName.TableName))
                        {
                            fieldNames.Insert(i + 1, useFieldName);
                            break;
                        }
                    }
                }
            }

            // Placeholders get the same RelevantPart as real fields, because they are in the list
            // by now.
            foreach (FieldName fieldName in fieldNames) fieldName.RelevantPart = relevantPart;
            return fieldNames;
		}

		/// <summary>
		/// Any exception, such as a null key or an index out of range, is swallowed, and data is
		/// set to an empty string.
		/// </summary>
		public void GetString(FieldKey fieldKey, out string data)
		{
            try
            {
			    _databaseRecordSets[fieldKey.DatabaseNumber].GetString(fieldKey.ColumnNumber, out data);
            }
            catch (Exception)
            {
                data = "";
            }
		}

        /// <summary>
        /// Builds an empty string-typed table with one column per field, named by the field's
        /// ToString. As a side effect it stores the resolved FieldKey on each FieldName. The
        /// returned fields list therefore has to be the one passed to ReadNextRow, which relies on
        /// those keys.
        /// </summary>
        public DataTable GetSchema(out List<FieldName> fields)
		{
			fields = null;
            if ((_databaseRecordSets == null) || (_databaseRecordSets.Count < 1)) return null;

			fields = GetFieldNames();
		    if ((fields == null) || (fields.Count == 0)) return null;

			DataTable schemaTable = new DataTable();
			foreach (FieldName fieldName in fields)
			{
			    FieldKey fieldKey;
			    // If any listed field cannot be found again, no schema is returned at all rather
			    // than a partial one.
			    if (!FindField(fieldName, out fieldKey) || fieldKey == null) return null;
			    fieldName.FieldKey = fieldKey;
			    // Every column is typed string, because values are always fetched through
			    // GetString.
			    schemaTable.Columns.Add(fieldName.ToString(), typeof(string));
			}
			return schemaTable;
		}

        /// <summary>
        /// Advances one record and fills a new row in the order of the schema's columns.
        /// sortedFields must line up one to one with those columns and carry FieldKeys set by
        /// GetSchema. DataTable.NewRow does not add the row to the table, so adding it is up to the
        /// caller.
        /// </summary>
        public DataRow ReadNextRow(DataTable schemaTable, List<FieldName> sortedFields)
		{
            if ((schemaTable == null) || (schemaTable.Columns.Count < 1) || (sortedFields == null) ||
                (sortedFields.Count < 1) || (schemaTable.Columns.Count != sortedFields.Count))
            {
                return null;
            }

            // Returns null both at end of data and when Read fails with an error; HasError tells
            // the two apart.
            if (!Read()) return null;
			DataRow row = schemaTable.NewRow();
			for (int i = 0; i < schemaTable.Columns.Count; i++)
			{
			    string fieldValue;
                GetString(sortedFields[i].FieldKey, out fieldValue);
				row[i] = fieldValue;
			}
			return row;
		}

		/// <summary>
		/// On the single path the inner recordset jumps to its last row and the current record
		/// number is copied from it. On the joined path the join is read forward until Read fails,
		/// and the last index reached sets the count.
		/// </summary>
		public bool GoToLastRecord()
		{
            if (_databaseRecordSets.Count == 0) return false;
			if (_databaseRecordSets.Count == 1)
			{
				bool retVal = _databaseRecordSets[0].GoToLastRecord();
				CurrentRecordNumber = _databaseRecordSets[0].CurrentRecordNumber;
				return retVal;
			}

			// After the last successful Read, CurrentRecordNumber holds the last row's index. For
			// example, after five joined rows it is 4, so _numRecords becomes 5. A failing Read
			// does not change the number.
			while (Read()) { }
			_numRecords = CurrentRecordNumber + 1;
            return true;
		}

		/// <summary>
		/// On the single path, CurrentRecordNumber is updated before the move and is not rolled
		/// back if the move fails. On the joined path records can only be reached by reading
		/// forward, so moving backward replays the join from the start.
		/// </summary>
		public bool GoToRecord(int recordNumber)
		{
            if (_databaseRecordSets.Count == 1)
			{
				CurrentRecordNumber = recordNumber;
				return _databaseRecordSets[0].GoToRecord(recordNumber);
			}

			// Returns true at once when already on the target, without reading.
			if (recordNumber == CurrentRecordNumber)
			{
			    return true;
			}

		    // Record 0 is reached by rewinding the outer join level and reading exactly one joined
		    // row.
		    if (recordNumber == 0)
			{
				CurrentRecordNumber = -1;
				ResetJoinRecordSets();
				if (!Read()) return false;
			}
		    else if (CurrentRecordNumber <= recordNumber)
		    {
		        // Since equality was handled above, the current record is strictly lower here. For
		        // example, going from 2 to 5 takes three successful Reads.
		        do
		        {
		            if (!Read())
		            {
		                // Running out of rows while moving forward reveals the total. For example,
		                // failing while on record 6 gives a count of 7, recorded only if no count
		                // was known.
		                if (_numRecords == -1)
		                {
		                    _numRecords = CurrentRecordNumber + 1;
		                }
		                return false;
		            }
		        } while (CurrentRecordNumber != recordNumber);
		    }
		    else if (CurrentRecordNumber > recordNumber)
		    {
		        // Moving backward rewinds the join and reads forward again to the requested record.
		        ResetJoinRecordSets();
		        // Starting again from -1 means the loop needs recordNumber + 1 successful Reads.
		        // For example, going back to 3 replays rows 0 through 3.
		        CurrentRecordNumber = -1;
		        while (CurrentRecordNumber < recordNumber)
		        {
		            if (!Read()) return false;
		        }
		    }

		    return true;
		}

		/// <summary>
		/// IsFieldKeyValid accepts a ColumnNumber of -1 as well as real column indexes, so -1 is
		/// passed on to the inner recordset.
		/// </summary>
		public bool IsFieldBlob(FieldKey fieldKey)
		{
			if (!IsFieldKeyValid(fieldKey))
			{
				return false;
			}
			return _databaseRecordSets[fieldKey.DatabaseNumber].IsFieldBlob(fieldKey.ColumnNumber);
		}

		/// <summary>
		/// Uses the absolute-column mapping. An index that cannot be mapped returns false, the same
		/// as a non-blob field.
		/// </summary>
		public bool IsFieldBlob(int column)
		{
		    int databaseNumber;
		    int newcolumn;
		    return  GetDatabaseAndColumnFromAbsoluteColumn(column, out databaseNumber, out newcolumn)
                    && _databaseRecordSets[databaseNumber].IsFieldBlob(newcolumn);
		}

		/// <summary>
		/// Returns false whenever any error is pending, here or in an inner recordset, before
		/// trying the lookup.
		/// </summary>
		public bool IsFieldBlob(FieldName fieldName)
		{
			if (HasError) return false;

			int databaseNumber;
			int fieldNumber;
			if (!FindField(fieldName, out databaseNumber, out fieldNumber))
			{
				return false;
			}
			return IsFieldBlob(new FieldKey(databaseNumber, fieldNumber));
		}

		/// <summary>
		/// Moves to the next row. With one recordset this is a direct Read. With several,
		/// databaseNumber is the current join level, and the loop works like nested for-loops: it
		/// reads the next row of that level's RightRecordSet and compares its join field with the
		/// LeftRecordSet's value. On a match it goes one level deeper; when the inner rows run out
		/// it steps back a level; when level 0 runs out, it advances the outermost LeftRecordSet
		/// and starts again. A row is complete when every level matches.
		/// </summary>
		public bool Read()
		{
		    if (_databaseRecordSets.Count == 1)
		    {
		        bool success = _databaseRecordSets[0].Read();
                if (success) CurrentRecordNumber++;
		        return success;
		    }

		    // Without join data, for example when conversion failed or no recordset was created,
		    // no row can be produced.
		    if (_multiDatabaseJoinRowInfoList == null) return false;
		    // The first call starts at the outermost level. Later calls resume at the innermost
		    // level, so the next row comes from advancing the last RightRecordSet past the
		    // previous match.
		    int databaseNumber = (CurrentRecordNumber == -1 ? 0 : _multiDatabaseJoinRowInfoList.Count - 1);
		    // Only the first call reads the outermost left row here. Later left rows are read in
		    // the loop when level 0's right side runs out.
		    if (CurrentRecordNumber == -1 && !_multiDatabaseJoinRowInfoList[databaseNumber].LeftRecordSet.Read()) return false;

		    string leftString;
		    // leftString must always hold the left join value for the current level, because every
		    // comparison in the loop uses it.
		    _multiDatabaseJoinRowInfoList[databaseNumber].LeftRecordSet.GetString(_multiDatabaseJoinRowInfoList[databaseNumber].LeftFieldNumber, out leftString);

            try
            {
                while (true)
                {
                    // Falling below level 0 means every inner combination for the current outer
                    // row is used up. The outer left row advances, and its right side restarts
                    // from the beginning.
                    if (databaseNumber < 0)
                    {
                        databaseNumber = 0;
                        if (!_multiDatabaseJoinRowInfoList[databaseNumber].LeftRecordSet.Read()) return false;
                        _multiDatabaseJoinRowInfoList[databaseNumber].LeftRecordSet.GetString(_multiDatabaseJoinRowInfoList[databaseNumber].LeftFieldNumber, out leftString);
                        _multiDatabaseJoinRowInfoList[databaseNumber].RightRecordSet.ResetToBeginning();
                    }

                    // An inner right side that runs out is not reset when stepping back. It is
                    // only reset later when its level is entered again from a new match one level
                    // up.
                    if (!_multiDatabaseJoinRowInfoList[databaseNumber].RightRecordSet.Read())
                    {
                        // The left value is refreshed only for a valid level. At -1 the branch at
                        // the top of the loop reads a new outer row instead.
                        if (--databaseNumber >= 0) _multiDatabaseJoinRowInfoList[databaseNumber].LeftRecordSet.GetString(_multiDatabaseJoinRowInfoList[databaseNumber].LeftFieldNumber, out leftString);
                        continue;
                    }
                    
                    string rightString;
                    _multiDatabaseJoinRowInfoList[databaseNumber].RightRecordSet.GetString(_multiDatabaseJoinRowInfoList[databaseNumber].RightFieldNumber, out rightString);

                    // For example, with one level joining A.id = B.aid: A's row has id 7, and B is
                    // read row by row until a row with aid 7 matches. The level then becomes 1,
                    // which equals the count, and the row is returned.
                    if (CompareData(leftString, rightString, _multiDatabaseJoinRowInfoList[databaseNumber]))
                    {
                        // Reaching the level count means every join condition holds, so a new
                        // combined record has been produced.
                        if (++databaseNumber == _multiDatabaseJoinRowInfoList.Count)
                        {
                            CurrentRecordNumber++;
                            return true;
                        }

                        // Entering a deeper level restarts its right side and loads that level's
                        // left join value from the recordset already placed by the match above.
                        _multiDatabaseJoinRowInfoList[databaseNumber].RightRecordSet.ResetToBeginning();
                        _multiDatabaseJoinRowInfoList[databaseNumber].LeftRecordSet.GetString(_multiDatabaseJoinRowInfoList[databaseNumber].LeftFieldNumber, out leftString);
                        continue;
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the inner recordsets end the read with false. The message is
                // kept so that ErrorMessage and HasError report it.
                ErrorMessage = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Passes the blob-file release to every inner recordset.
        /// </summary>
        public void ReleaseBlobFiles()
        {
            foreach (DatabaseRecordSet recordset in _databaseRecordSets)
            {
                recordset.ReleaseBlobFiles();
            }
        }

		/// <summary>
		/// Asks each recordset in list order, and the first one that resolves the string wins. Null
		/// means no recordset recognised it.
		/// </summary>
		public FieldName ResolveFieldName(string fieldNameString)
		{
            foreach (DatabaseRecordSet recordSet in _databaseRecordSets)
            {
                FieldName fieldName = recordSet.ResolveFieldName(fieldNameString);
                if (fieldName != null) return fieldName;
            }
            return null;
		}

		/// <summary>
		/// Loads up to maxRows rows from the current position onward; it does not rewind first. The
		/// count check comes after each row is loaded, so a maxRows of 0 or less still loads one
		/// row when one is available.
		/// </summary>
		public DataSet ToDataSet(int maxRows)
		{
		    List<FieldName> fieldNames;
			DataTable schemaTable = GetSchema(out fieldNames);
            // GetSchema sets a FieldKey on each returned FieldName, and the key array below
            // depends on that.
            if (schemaTable == null || fieldNames == null || fieldNames.Count < 1) return null;

			FieldKey[] fieldKeys = new FieldKey[fieldNames.Count];
			for (int i = 0; i < fieldNames.Count; i++)
			{
				fieldKeys[i] = fieldNames[i].FieldKey;
			}

		    DataSet dataSet = new DataSet();
			dataSet.Tables.Add(schemaTable);

			// BeginLoadData turns off notifications and constraint checks during the bulk load.
			// LoadDataRow with true adds each row as unchanged.
			schemaTable.BeginLoadData();
            // One buffer is reused for every row. LoadDataRow copies its values into the new row,
            // so overwriting the buffer on the next pass is harmless.
            object[] values = new object[fieldKeys.Length];
            int numRows = 0;
            while (Read())
			{
			    for (int i = 0; i < fieldKeys.Length; i++)
				{
				    string value;
					GetString(fieldKeys[i], out value);
				    values[i] = value;
				}
				schemaTable.LoadDataRow(values, true);
			    if (++numRows >= maxRows) break;
            }
			schemaTable.EndLoadData();

			return dataSet;
		}

        /// <summary>
        /// Int32.MaxValue as the limit means all remaining rows are read.
        /// </summary>
        public DataSet ToDataSet()
        {
            return ToDataSet(Int32.MaxValue);
        }

        /// <summary>
        /// Gives direct access to one inner recordset; an index out of range returns null.
        /// </summary>
        public DatabaseRecordSet GetDatabaseRecordSet(int index)
        {
            if (index < 0 || index >= _databaseRecordSets.Count) return null;
            return _databaseRecordSets[index];
        }

        /// <summary>
        /// Returns this object's own message if there is one, otherwise the first non-empty message
        /// from an inner recordset in list order, otherwise an empty string.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (!String.IsNullOrEmpty(_errorMessage)) return _errorMessage;
                foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
                {
                    if (!string.IsNullOrEmpty(databaseRecordSet.ErrorMessage)) return databaseRecordSet.ErrorMessage;
                }
                return String.Empty;
            }
            // Private so that only this class, for example Read's exception handler, can record an
            // error.
            private set { _errorMessage = value; }
        }

        /// <summary>
        /// Uses the same order as ErrorMessage: this object's code first, then the first inner
        /// recordset with an error.
        /// </summary>
        public DatabaseErrorCode ErrorCode
        {
            get
            {
                if (_errorCode != DatabaseErrorCode.NoError) return _errorCode;
                foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
                {
                    if (databaseRecordSet.ErrorCode != DatabaseErrorCode.NoError) return databaseRecordSet.ErrorCode;
                }
                return DatabaseErrorCode.NoError;
            }
        }

        /// <summary>
        /// True when either a message or a code is present, so an error that sets only one of them
        /// is still reported.
        /// </summary>
        public bool HasError
        {
            get { return !String.IsNullOrEmpty(ErrorMessage) || ((ErrorCode != DatabaseErrorCode.NoError)); }
        }

		/// <summary>
		/// The sum of all recordsets' column counts, which is the exclusive upper bound for
		/// absolute column indexes.
		/// </summary>
		public int NumColumns
		{
			get
			{
				int numColumns = 0;

				foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
				{
				    numColumns += databaseRecordSet.NumColumns;
				}
				return numColumns;
			}
		}

		/// <summary>
		/// On the joined path this stays -1 until the end of data has been reached by navigation,
		/// since the join size is not known in advance.
		/// </summary>
		public int NumRecords
		{
			get
			{
				if (_databaseRecordSets.Count == 1)
				{
					return _databaseRecordSets[0].NumRecords;
				}
				return _numRecords;
			}
		    private set { _numRecords = value; }
		}

		public DatabaseReadMethod ReadMethod { get; private set; }

        /// <summary>
        /// (multi-recordset internal method) Compares two strings according to the binary operator
        /// </summary>
        /// <returns>true if the data is considered *equal* and the record should be returned</returns>
        private bool CompareData(string string1In, string string2In, MultiDatabaseJoinRowInfo multiDatabaseJoinRowInfo)
        {
            // Tests one join condition between the left and right values, using the two column
            // types and the operator stored on the join level. When the types are numeric and both
            // strings parse, numbers are compared. Otherwise, or when the type pair is not
            // handled, the strings themselves are compared at the end.
            DbType leftDbType = multiDatabaseJoinRowInfo.LeftDbType;
            DbType rightDbType = multiDatabaseJoinRowInfo.RightDbType;
            DbOperator dbOperator = multiDatabaseJoinRowInfo.Operator;
            string string1;
            string string2;

            // When only the right side is numeric, the operands are swapped so that the numeric
            // side drives parsing, and the operator is mirrored. For example, left String "5" <
            // right Int32 "7" becomes "7" > "5", which is true, the same answer.
            if ((leftDbType != rightDbType) && (!leftDbType.IsNumeric() && rightDbType.IsNumeric()))
            {
                string1 = string2In;
                string2 = string1In;
                DbType tempDbType = leftDbType;
                leftDbType = rightDbType;
                rightDbType = tempDbType;
                if (dbOperator == DbOperator.Lesser) dbOperator = DbOperator.Greater; else if (dbOperator == DbOperator.Greater) dbOperator = DbOperator.Lesser;
                else if (dbOperator == DbOperator.LesserOrEqual) dbOperator = DbOperator.GreaterOrEqual; else if (dbOperator == DbOperator.GreaterOrEqual) dbOperator = DbOperator.LesserOrEqual;
            }
            else
            {
                string1 = string1In;
                string2 = string2In;
            }

            // Each inner switch ends with break when a parse fails or the type pair is not listed.
            // Control then reaches the string comparison at the bottom.
            if (leftDbType.IsNumeric())
            {
                switch (leftDbType)
                {
                    case DbType.Int16:
                    case DbType.Int32:
                    case DbType.Int64:
                    case DbType.UInt16:
                    case DbType.UInt32:
                    case DbType.VarNumeric:
                        // Left value is a whole number of up to 64 signed bits. The right side is
                        // parsed to match its declared type.
                        long long1;
                        if (long.TryParse(string1, out long1))
                        {
                            switch (rightDbType)
                            {
                                case DbType.Int16:
                                case DbType.Int32:
                                case DbType.Int64:
                                case DbType.UInt16:
                                case DbType.UInt32:
                                case DbType.VarNumeric:
                                    long long2;
                                    if (long.TryParse(string2, out long2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (long1 == long2);
                                            case DbOperator.NotEqual: return (long1 != long2);
                                            case DbOperator.Lesser: return (long1 < long2);
                                            case DbOperator.Greater: return (long1 > long2);
                                            case DbOperator.LesserOrEqual: return (long1 <= long2);
                                            case DbOperator.GreaterOrEqual: return (long1 >= long2);
                                        }
                                    }
                                    break;
                                case DbType.Decimal:
                                    decimal decimal2;
                                    if (decimal.TryParse(string2, out decimal2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (long1 == decimal2);
                                            case DbOperator.NotEqual: return (long1 != decimal2);
                                            case DbOperator.Lesser: return (long1 < decimal2);
                                            case DbOperator.Greater: return (long1 > decimal2);
                                            case DbOperator.LesserOrEqual: return (long1 <= decimal2);
                                            case DbOperator.GreaterOrEqual: return (long1 >= decimal2);
                                        }
                                    }
                                    break;
                                case DbType.Double:
                                    double double2;
                                    if (double.TryParse(string2, out double2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (long1 == double2);
                                            case DbOperator.NotEqual: return (long1 != double2);
                                            case DbOperator.Lesser: return (long1 < double2);
                                            case DbOperator.Greater: return (long1 > double2);
                                            case DbOperator.LesserOrEqual: return (long1 <= double2);
                                            case DbOperator.GreaterOrEqual: return (long1 >= double2);
                                        }
                                    }
                                    break;
                                case DbType.UInt64:
                                    UInt64 uint2;
                                    if (UInt64.TryParse(string2, out uint2))
                                    {
                                        // A right value above Int64.MaxValue cannot fit in a long.
                                        // The left becomes 0 and the right becomes Int64.MaxValue,
                                        // so the left is treated as smaller. For example, 5 versus
                                        // 2^63 compares as 0 < Int64.MaxValue.
                                        if (uint2 > Int64.MaxValue) long1 = 0;
                                        long2 = (uint2 > Int64.MaxValue ? Int64.MaxValue : (long) uint2);
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (long1 == long2);
                                            case DbOperator.NotEqual: return (long1 != long2);
                                            case DbOperator.Lesser: return (long1 < long2);
                                            case DbOperator.Greater: return (long1 > long2);
                                            case DbOperator.LesserOrEqual: return (long1 <= long2);
                                            case DbOperator.GreaterOrEqual: return (long1 >= long2);
                                        }
                                    }
                                    break;
                                // For right types not listed, such as strings, the right text is
                                // tried as a long first and then as a double.
                                default:
                                    if (long.TryParse(string2, out long2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (long1 == long2);
                                            case DbOperator.NotEqual: return (long1 != long2);
                                            case DbOperator.Lesser: return (long1 < long2);
                                            case DbOperator.Greater: return (long1 > long2);
                                            case DbOperator.LesserOrEqual: return (long1 <= long2);
                                            case DbOperator.GreaterOrEqual: return (long1 >= long2);
                                        }
                                    }
                                    else if (double.TryParse(string2, out double2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (long1 == double2);
                                            case DbOperator.NotEqual: return (long1 != double2);
                                            case DbOperator.Lesser: return (long1 < double2);
                                            case DbOperator.Greater: return (long1 > double2);
                                            case DbOperator.LesserOrEqual: return (long1 <= double2);
                                            case DbOperator.GreaterOrEqual: return (long1 >= double2);
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    // Left is decimal. Right Int and UInt64 values convert to decimal without
                    // loss. Right types not listed here, such as Double, reach the string
                    // comparison.
                    case DbType.Decimal:
                        decimal decimal1;
                        if (decimal.TryParse(string1, out decimal1))
                        {
                            switch (rightDbType)
                            {
                                case DbType.Int16:
                                case DbType.Int32:
                                case DbType.Int64:
                                case DbType.UInt16:
                                case DbType.UInt32:
                                case DbType.VarNumeric:
                                    long long2;
                                    if (long.TryParse(string2, out long2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (decimal1 == long2);
                                            case DbOperator.NotEqual: return (decimal1 != long2);
                                            case DbOperator.Lesser: return (decimal1 < long2);
                                            case DbOperator.Greater: return (decimal1 > long2);
                                            case DbOperator.LesserOrEqual: return (decimal1 <= long2);
                                            case DbOperator.GreaterOrEqual: return (decimal1 >= long2);
                                        }
                                    }
                                    break;
                                case DbType.Decimal:
                                    decimal decimal2;
                                    if (decimal.TryParse(string2, out decimal2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (decimal1 == decimal2);
                                            case DbOperator.NotEqual: return (decimal1 != decimal2);
                                            case DbOperator.Lesser: return (decimal1 < decimal2);
                                            case DbOperator.Greater: return (decimal1 > decimal2);
                                            case DbOperator.LesserOrEqual: return (decimal1 <= decimal2);
                                            case DbOperator.GreaterOrEqual: return (decimal1 >= decimal2);
                                        }
                                    }
                                    break;
                                case DbType.UInt64:
                                    UInt64 uint2;
                                    if (UInt64.TryParse(string2, out uint2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (decimal1 == uint2);
                                            case DbOperator.NotEqual: return (decimal1 != uint2);
                                            case DbOperator.Lesser: return (decimal1 < uint2);
                                            case DbOperator.Greater: return (decimal1 > uint2);
                                            case DbOperator.LesserOrEqual: return (decimal1 <= uint2);
                                            case DbOperator.GreaterOrEqual: return (decimal1 >= uint2);
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    // Left is double. A right Decimal is not listed here, so that pair is compared
                    // as strings.
                    case DbType.Double:
                        double double1;
                        if (double.TryParse(string1, out double1))
                        {
                            switch (rightDbType)
                            {
                                case DbType.Int16:
                                case DbType.Int32:
                                case DbType.Int64:
                                case DbType.UInt16:
                                case DbType.UInt32:
                                case DbType.VarNumeric:
                                    long long2;
                                    if (long.TryParse(string2, out long2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (double1 == long2);
                                            case DbOperator.NotEqual: return (double1 != long2);
                                            case DbOperator.Lesser: return (double1 < long2);
                                            case DbOperator.Greater: return (double1 > long2);
                                            case DbOperator.LesserOrEqual: return (double1 <= long2);
                                            case DbOperator.GreaterOrEqual: return (double1 >= long2);
                                        }
                                    }
                                    break;
                                case DbType.Double:
                                    double double2;
                                    if (double.TryParse(string2, out double2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (double1 == double2);
                                            case DbOperator.NotEqual: return (double1 != double2);
                                            case DbOperator.Lesser: return (double1 < double2);
                                            case DbOperator.Greater: return (double1 > double2);
                                            case DbOperator.LesserOrEqual: return (double1 <= double2);
                                            case DbOperator.GreaterOrEqual: return (double1 >= double2);
                                        }
                                    }
                                    break;
                                case DbType.UInt64:
                                    UInt64 uint2;
                                    if (UInt64.TryParse(string2, out uint2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (double1 == uint2);
                                            case DbOperator.NotEqual: return (double1 != uint2);
                                            case DbOperator.Lesser: return (double1 < uint2);
                                            case DbOperator.Greater: return (double1 > uint2);
                                            case DbOperator.LesserOrEqual: return (double1 <= uint2);
                                            case DbOperator.GreaterOrEqual: return (double1 >= uint2);
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    // Left is UInt64. Its pairing with signed right values needs clamping, since
                    // either side may fall outside the other's range.
                    case DbType.UInt64:
                        UInt64 uint1;
                        if (UInt64.TryParse(string1, out uint1))
                        {
                            switch (rightDbType)
                            {
                                case DbType.Int16:
                                case DbType.Int32:
                                case DbType.Int64:
                                case DbType.UInt16:
                                case DbType.UInt32:
                                case DbType.VarNumeric:
                                    long long2;
                                    if (long.TryParse(string2, out long2))
                                    {
                                        // A left value above Int64.MaxValue is clamped and the
                                        // right forced to 0, so the left is treated as larger. For
                                        // example, 2^63 versus -1 compares as Int64.MaxValue > 0.
                                        long1 = (uint1 > Int64.MaxValue ? Int64.MaxValue : (long) uint1);
                                        if (uint1 > Int64.MaxValue) long2 = 0;
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (long1 == long2);
                                            case DbOperator.NotEqual: return (long1 != long2);
                                            case DbOperator.Lesser: return (long1 < long2);
                                            case DbOperator.Greater: return (long1 > long2);
                                            case DbOperator.LesserOrEqual: return (long1 <= long2);
                                            case DbOperator.GreaterOrEqual: return (long1 >= long2);
                                        }
                                    }
                                    break;
                                case DbType.Decimal:
                                    decimal decimal2;
                                    if (decimal.TryParse(string2, out decimal2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (uint1 == decimal2);
                                            case DbOperator.NotEqual: return (uint1 != decimal2);
                                            case DbOperator.Lesser: return (uint1 < decimal2);
                                            case DbOperator.Greater: return (uint1 > decimal2);
                                            case DbOperator.LesserOrEqual: return (uint1 <= decimal2);
                                            case DbOperator.GreaterOrEqual: return (uint1 >= decimal2);
                                        }
                                    }
                                    break;
                                case DbType.Double:
                                    double double2;
                                    if (double.TryParse(string2, out double2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (uint1 == double2);
                                            case DbOperator.NotEqual: return (uint1 != double2);
                                            case DbOperator.Lesser: return (uint1 < double2);
                                            case DbOperator.Greater: return (uint1 > double2);
                                            case DbOperator.LesserOrEqual: return (uint1 <= double2);
                                            case DbOperator.GreaterOrEqual: return (uint1 >= double2);
                                        }
                                    }
                                    break;
                                case DbType.UInt64:
                                    UInt64 uint2;
                                    if (UInt64.TryParse(string2, out uint2))
                                    {
                                        switch (dbOperator)
                                        {
                                            case DbOperator.Equal: return (uint1 == uint2);
                                            case DbOperator.NotEqual: return (uint1 != uint2);
                                            case DbOperator.Lesser: return (uint1 < uint2);
                                            case DbOperator.Greater: return (uint1 > uint2);
                                            case DbOperator.LesserOrEqual: return (uint1 <= uint2);
                                            case DbOperator.GreaterOrEqual: return (uint1 >= uint2);
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                }
            }

            // The string fallback uses ordinal == for Equal and NotEqual, but string.Compare for
            // ordering, which is culture-sensitive. Any other operator value counts as a match.
            switch (dbOperator)
            {
                case DbOperator.Equal: return (string1 == string2);
                case DbOperator.NotEqual: return (string1 != string2);
                case DbOperator.Lesser: return (string.Compare(string1, string2) < 0);
                case DbOperator.Greater: return (string.Compare(string1, string2) > 0);
                case DbOperator.LesserOrEqual: return (string.Compare(string1, string2) <= 0);
                case DbOperator.GreaterOrEqual: return (string.Compare(string1, string2) >= 0);
                default: return true;
            }
        }

        /// <summary>
        /// (multi-recordset internal method) Rewinds the outermost join so Read starts again from the first row
        /// </summary>
        private void ResetJoinRecordSets()
        {
            // Only level 0 is rewound. Deeper right sides are reset by Read itself whenever a
            // level is entered from a new match, and Read's first call re-reads the outermost left
            // row.
            if (_multiDatabaseJoinRowInfoList == null || _multiDatabaseJoinRowInfoList.Count == 0) return;
            _multiDatabaseJoinRowInfoList[0].LeftRecordSet.ResetToBeginning();
            _multiDatabaseJoinRowInfoList[0].RightRecordSet.ResetToBeginning();
        }

        /// <summary>
        /// (multi-recordset internal method) Get the specified recordset
        /// </summary>
        private DatabaseRecordSet FindRecordSet(string recordSetName)
        {
            // Returns the first recordset whose Name matches exactly, or null when none does.
            foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
            {
                if (databaseRecordSet.Name == recordSetName) return databaseRecordSet;
            }
            return null;
        }

        /// <summary>
        /// (multi-recordset internal method) Creates recordsets and sub-recordsets from the XML configuration
        /// </summary>
        private void CreateRecordSets(DatabaseSetupData databaseSetupData, List<RecordSetData> recordSets, RecordSetOptions recordSetOptions)
		{
			// The recordSets parameter is only checked for null. The recordset to build is taken
			// from databaseSetupData's primary recordset.
			if (recordSets == null || recordSetOptions == null) return;

            RecordSetData primaryRecordSet = databaseSetupData.GetPrimaryRecordSetData();
            if (primaryRecordSet == null) return;

            // A multi-recordset primary creates one DatabaseRecordSet per sub-entry, in
            // configuration order. That order fixes the database numbers and absolute column
            // ranges.
            if ((primaryRecordSet as MultiRecordSetData) != null)
            {
                MultiRecordSetData multiRecordSetData = (primaryRecordSet as MultiRecordSetData);
                if (multiRecordSetData == null) return;

                List<RecordSetData> multiRecordSets = multiRecordSetData.RecordSets;
                if (multiRecordSets == null) return;

                foreach (RecordSetData recordSetData in multiRecordSets)
                {
                    // Each lookup overwrites _errorCode and _errorMessage through the out
                    // parameters, so they always reflect the most recent lookup.
                    DatabaseConnectionData databaseConnection = XmlSerializationUtility.GetDatabaseConnectionData(recordSetData.Connection, databaseSetupData.DatabaseConnections, recordSetOptions.DatabaseConnectionsPath, out _errorCode, out _errorMessage);
                    // A failed connection lookup stops creation. Sub-recordsets already created
                    // stay in the list.
                    if (databaseConnection == null) break;

                    // Sub-recordsets are always opened with RandomRead, whatever ReadMethod the
                    // options ask for.
                    DatabaseRecordSet newSubRecordSet = new DatabaseRecordSet(databaseConnection, recordSetData, recordSetOptions.FilterVariables, DatabaseReadMethod.RandomRead, recordSetOptions.FetchAllFields, recordSetOptions.IgnoreQueryPrompts, recordSetOptions.UsedFields) { DateTimeFormat = recordSetOptions.DateTimeFormat };
                    if (newSubRecordSet.ErrorCode == DatabaseErrorCode.NoError)
                    {
                        _databaseRecordSets.Add(newSubRecordSet);
                    }
                    else
                    {
                        // The first sub-recordset that reports an error is not kept. Its code and
                        // message are copied up, and creation stops.
                        _errorCode = newSubRecordSet.ErrorCode;
                        _errorMessage = newSubRecordSet.ErrorMessage;
                        break;
                    }
                }
            }
            else
            {
                // A single recordset is opened with the connection named by the primary recordset
                // itself.
                DatabaseConnectionData databaseConnection = XmlSerializationUtility.GetDatabaseConnectionData(primaryRecordSet.Connection, databaseSetupData.DatabaseConnections, recordSetOptions.DatabaseConnectionsPath, out _errorCode, out _errorMessage);
                if (databaseConnection == null) return;

                DatabaseRecordSet newRecordSet;

                {
                    // Unlike sub-recordsets, the single recordset uses the caller's ReadMethod
                    // from the options.
                    newRecordSet = new DatabaseRecordSet(databaseConnection, primaryRecordSet, recordSetOptions.FilterVariables, recordSetOptions.ReadMethod, recordSetOptions.FetchAllFields, recordSetOptions.IgnoreQueryPrompts, recordSetOptions.UsedFields) { DateTimeFormat = recordSetOptions.DateTimeFormat };
                    if (newRecordSet.ErrorCode == DatabaseErrorCode.NoError)
                    {
                        _databaseRecordSets.Add(newRecordSet);
                    }
                    else
                    {
                        _errorCode = newRecordSet.ErrorCode;
                        _errorMessage = newRecordSet.ErrorMessage;
                    }
                }
            }
		}

        /// <summary>
        /// With one recordset, it tries the exact name and then the same name without a table part.
        /// With several, the first recordset whose Name equals the field's RecordSetName decides
        /// the result. A blank RecordSetName instead tries every recordset in order. databaseNumber
        /// ends as that recordset's list index.
        /// </summary>
        private bool FindField(FieldName fieldName, out int databaseNumber, out int fieldNumber)
		{
			databaseNumber = 0;

            if (_databaseRecordSets.Count == 1)
            {
                if (_databaseRecordSets[0].FindField(fieldName, out fieldNumber)) return true;

                FieldName newFieldName = new FieldName(fieldName.RecordSetName, null, fieldName.ColumnName,
                                                       fieldName.FieldStartQuoteChar, fieldName.FieldEndQuoteChar);
                return _databaseRecordSets[0].FindField(newFieldName, out fieldNumber);
            }

            foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
            {
                // databaseNumber counts the recordsets passed over, so it equals the list index of
                // the recordset that answers. A named match that lacks the column returns false
                // without trying other recordsets.
                if (databaseRecordSet.Name != fieldName.RecordSetName) databaseNumber++; else return databaseRecordSet.FindField(fieldName, out fieldNumber);
            }

            // Reached when no recordset name matched. Only a blank name gets the search across all
            // recordsets; any other unknown name falls through to false.
            if (string.IsNullOrWhiteSpace(fieldName.RecordSetName)) // Can error if supply recordset name that doesn't exist, but for compatibility with auto-mapping and use in web sites, permit this
            {
                databaseNumber = 0;
                foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
                {
                    // The caller's FieldName is changed while searching so each recordset sees its
                    // own name. It is set to an empty string afterwards in both outcomes, so a
                    // null name comes back empty.
                    fieldName.RecordSetName = databaseRecordSet.Name;
                    if (databaseRecordSet.FindField(fieldName, out fieldNumber))
                    {
                        fieldName.RecordSetName = string.Empty;
                        return true;
                    }
                    databaseNumber++;
                }
                fieldName.RecordSetName = string.Empty;
            }

            // Both outputs are zeroed on failure, so they never point at a partial match.
            databaseNumber = 0;
            fieldNumber = 0;
            return false;
		}

		/// <summary>
		/// Subtracts each recordset's column count until the index falls inside one. For example,
		/// with counts 3 and 4, column 6 gives recordset 1, local column 3, and column 7 runs past
		/// the end and returns false.
		/// </summary>
		private bool GetDatabaseAndColumnFromAbsoluteColumn(int column, out int databaseNumber, out int newcolumn)
		{
		    databaseNumber = 0;
		    newcolumn = column;

			if (column < 0)
			{
				return false;
			}

			foreach (DatabaseRecordSet databaseRecordSet in _databaseRecordSets)
			{
				if (newcolumn < databaseRecordSet.NumColumns)
			    {
				    return true;
				}
				databaseNumber++;
				newcolumn -= databaseRecordSet.NumColumns;
			}

			return false;
		}

		/// <summary>
		/// A DatabaseNumber must index an existing recordset. ColumnNumber may run from -1 up to
		/// one less than that recordset's column count.
		/// </summary>
		private bool IsFieldKeyValid(FieldKey fieldKey)
		{
			if (fieldKey.DatabaseNumber < 0 || fieldKey.DatabaseNumber >= _databaseRecordSets.Count)
			{
				return false;
			}

			if (fieldKey.ColumnNumber < -1 || fieldKey.ColumnNumber >= _databaseRecordSets[fieldKey.DatabaseNumber].NumColumns)
			{
				return false;
			}

			return true;
		}
	}
}
