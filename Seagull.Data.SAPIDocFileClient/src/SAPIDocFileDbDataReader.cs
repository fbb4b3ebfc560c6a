using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Seagull.Data.ClientBase;

namespace Seagull.Data.SAPIDocFileClient
{
    /// <summary>
    ///     This class represents the ADO.NET DataReader will which be used to get the resultset for accessing client side SAP IDoc data.
    ///     This is the only method defined in ADO.NET for accessing client data.
    /// </summary>
    public class SAPIDocFileDbDataReader : ClientDbDataReader, IEnumerator
    {
        private static readonly string IDOCTYP = "IDOCTYP";
        private static readonly string SEGNAM = "SEGNAM";
        private static readonly string SingleSpace = " ";
        private SAPIDocFileDbConnection _SAPIDocFileDbConnection;
        private List<string> _bufferedIDocRecord;
        private bool _foundIDocType;

        /// <summary>
        /// Gets the number of fields in the IDoc record.
        /// </summary>
        public override int FieldCount
        {
            get
            {
                //
                // Documentation for "FieldCount" states:
                // "Throws a NotSupportedException if this reader is closed and from the SqlAPIDocReader.FieldCount property,
                // which does not assume an existing open reader".
                //
                if (_SAPIDocFileDbConnection.State != ConnectionState.Open)
                {
                    // This property throws when the connection is not open, instead of returning
                    // 0.
                    throw new NotSupportedException();
                }

                if (_bufferedIDocRecord == null)
                {
                    return 0;
                }

                return _bufferedIDocRecord.Count;
            }
        }

        /// <summary>
        /// Returns true if the IDoc record is not empty.
        /// </summary>
        public override bool HasRows
        {
            // The buffer is null, not empty, when no row was produced, so this tracks the result
            // of the last Read.
            get { return _bufferedIDocRecord != null; }
        }

        /// <summary>
        /// Returns true if the SAP IDoc file is closed.
        /// </summary>
        public override bool IsClosed
        {
            get { return _SAPIDocFileDbConnection.State == ConnectionState.Closed; }
        }

        /// <summary>
        /// Get a copy of the SAP IDoc Db Command object used to construct this data set.
        /// </summary>
        public SAPIDocFileDbCommand SAPIDocFileDbCommand { get; private set; }

        /// <summary>
        /// This constructor is normally called by SAPIDocFileDbConnection.ExecuteReader()
        /// </summary>
        /// <param name="sapIDocFileDbConnection">
        /// A reference to an open SAP IDoc filed DB connection. See the ExecuteReader method of SAPIDocFileDbConnection.
        /// </param>
        public SAPIDocFileDbDataReader(SAPIDocFileDbConnection sapIDocFileDbConnection)
            : this(sapIDocFileDbConnection, null)
        {
        }

        /// <summary>
        /// This constructor is normally called by SAPIDocFileDbConnection.ExecuteReader()
        /// </summary>
        /// <param name="sapIDocFileDbConnection">
        /// A reference to an open SAP IDoc filed DB connection. See the ExecuteReader method of SAPIDocFileDbConnection.
        /// </param>
        /// <param name="sapIDocFileDbCommand">
        /// A reference to an open SAP IDoc file DB command. The command is set as a property of this class for future use.
        /// </param>
        public SAPIDocFileDbDataReader(SAPIDocFileDbConnection sapIDocFileDbConnection, SAPIDocFileDbCommand sapIDocFileDbCommand)
        {
            _SAPIDocFileDbConnection = sapIDocFileDbConnection;
            SAPIDocFileDbCommand = sapIDocFileDbCommand;

            // Constructing a reader opens the connection if needed, so the caller doesn't have to
            // open it first.
            if (_SAPIDocFileDbConnection.State != ConnectionState.Open)
            {
                _SAPIDocFileDbConnection.Open();
            }

            // We assume an open DataReader retains the SAP IDoc-specifc filters defined for
            // the connection when the DataReader was constructed.
            ApplySAPIDocFields(_SAPIDocFileDbConnection.SAPIDocFields);
        }

        /// <summary>
        /// Close the SAP IDoc file that we are reading from.
        /// </summary>
        public override void Close()
        {
            Clear();
            _SAPIDocFileDbConnection.Close();
        }

        /// <summary>
        /// Returns the string representation of the value specified by an ordinal argument.
        /// </summary>
        /// <param name="ordinal">This zero-based index value specifies which value to retrieve.</param>
        public override string GetString(int ordinal)
        {
            // Throw exception on our protocol (tests want this). Differs from System.Data.SqlClient.Reader.

            if ((ordinal < 0) || (ordinal >= FieldCount))
            {
                throw new InvalidCastException();
            }

            // Get the value from the buffered IDoc record and return it to the caller.

            string value = _bufferedIDocRecord[ordinal];
            // An empty field value is reported as null. In contrast, IsDBNull also treats
            // whitespace as null.
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// This method returns the schema table as defined by the current IDoc record.
        /// </summary>
        /// <returns>A reference to an exported DataTable that defines the current SAP IDoc record.</returns>
        public override DataTable GetSchemaTable()
        {
            return _SAPIDocFileDbConnection.GetSchema();
        }

        /// <summary>
        /// This method copies the IDoc record into the value[] array.  Note that if the array
        /// is not long enough to copy all new succeeding values they are lost.
        /// </summary>
        public override int GetValues(object[] values)
        {
            // No buffered IDoc record, no fields.

            if (_bufferedIDocRecord == null)
            {
                return 0;
            }

            // Copy the IDoc fields into the buffer - might truncate because of size
            // of values array.

            int count = 0;

            // Copying stops at the shorter of the record and the array, so extra fields are
            // dropped silently.
            for (int i = 0; i < _bufferedIDocRecord.Count && i < values.Length; i++)
            {
                values[i] = _bufferedIDocRecord[i];
                count++;
            }

            // Return the number of fields copied.

            return count;
        }

        /// <summary>
        /// Return true if there is no data in the specified field.
        /// </summary>
        /// <param name="ordinal">The index of the field for testing.</param>
        public override bool IsDBNull(int ordinal)
        {
            if (_bufferedIDocRecord == null)
            {
                return true;
            }

            // Indexing into the list throws when ordinal is out of range.
            var fieldValue = _bufferedIDocRecord[ordinal];
            return string.IsNullOrWhiteSpace(fieldValue);
        }

        /// <summary>
        /// Returns false, since the SAP IDoc file holds a single result set.
        /// </summary>
        public override bool NextResult()
        {
            return false;
        }

        /// <summary>
        /// GetLine to the next position of the SAP IDoc client dataset.
        /// </summary>
        public override bool Read()
        {
            var dataSegment = _SAPIDocFileDbConnection.IDocDataSegment;
            var control = _SAPIDocFileDbConnection.IDocControlSegment;
            ParserSegment newGroup = null;

            // The record is reset before reading, so HasRows is false whenever this call yields
            // nothing.
            _bufferedIDocRecord = null;

            // We should be in a loop until EOF is reached or a complete record is found.

            if (dataSegment == null || control == null)
            {
                return false;
            }

            // Skip lines until we find the first useful IDoc type.

            if (!_foundIDocType)
            {
                // Only the first call skips ahead to a line whose control IDOCTYP matches the
                // connection's IDoc type. If none matches, the reader sits at end of file and
                // later reads return false. Clear re-arms this step.
                while (_SAPIDocFileDbConnection.LineReader.GetLine())
                {
                    var idocType = GetFieldValueFromBufferedLine(control, IDOCTYP);
                    if ((!string.IsNullOrWhiteSpace(idocType)) &&
                        (idocType == _SAPIDocFileDbConnection.IDocType))
                    {
                        break;
                    }
                }
                // This is set even when no matching type was found, so the skip never runs twice.
                _foundIDocType = true;
            }

            // If the UseEmptyData flag is set, all field values are cleared.

            if (_SAPIDocFileDbConnection.UseEmptyData)
            {
                // UseEmptyData wipes the group segment's subtree before each row, so values from
                // the previous group don't carry into this one.
                var groupSegmentItem = control.FindParserSegment(_SAPIDocFileDbConnection.GroupChangeSegmentName);
                if (groupSegmentItem != null)
                {
                    groupSegmentItem.ClearCurrentFieldValues();
                }
            }

            // This loop iterates until we reach end-of-file or until we find a valid dataset record.

            var anyFieldExtracted = false;
            // Segments before the first group-change segment are still extracted, and they feed
            // the first row.
            while (newGroup == null && _SAPIDocFileDbConnection.LineReader.GetLine())
            {
                // See what kind of segment we have (e.g. "E1EDK01").

                var segmentName = GetFieldValueFromBufferedLine(dataSegment, SEGNAM);

                if (!string.IsNullOrWhiteSpace(segmentName))
                {
                    var segment = control.FindParserSegment(segmentName);
                    if (segment != null)
                    {
                        anyFieldExtracted |= ExtractFieldValuesFromBufferedLine(segment);
                        // This compares names exactly, not with SegmentsEqual, so a numbered
                        // variant of the group name doesn't start a group.
                        if (segmentName == _SAPIDocFileDbConnection.GroupChangeSegmentName)
                        {
                            newGroup = segment;
                        }
                    }
                }
            }

            // Now that we have the highest-scoped group change segment, create the dataset new record.
            // Read all following segments until the next group change segment is reached.

            var skipRead = false;
            if (newGroup != null)
            {
                // Lines are collected until the next segment whose Name equals the group segment's
                // Name, or until end of file.
                while (_SAPIDocFileDbConnection.LineReader.GetLine())
                {
                    // See what kind of segment we have (e.g. "E1EDK01").

                    var segmentName = GetFieldValueFromBufferedLine(dataSegment, SEGNAM);

                    if (!string.IsNullOrWhiteSpace(segmentName))
                    {
                        var segment = control.FindParserSegment(segmentName);
                        if (segment != null)
                        {
                            //
                            // The next group change segment starts a new data set; push it back
                            // so the next read begins with it.
                            //
                            if (segment.Name == newGroup.Name)
                            {
                                skipRead = true;
                                // The line that starts the next group is pushed back, so the next
                                // Read picks it up in its first loop.
                                _SAPIDocFileDbConnection.LineReader.UnGetLine();
                                break;
                            }
                            ExtractFieldValuesFromBufferedLine(segment);
                            anyFieldExtracted = true;
                        }
                    }
                }
            }

            if (anyFieldExtracted)
            {
                _bufferedIDocRecord = new List<string>();

                // A row holds one value per parser field, in ParserFieldList order, including
                // fields that were never set (null).
                _SAPIDocFileDbConnection.ParserFieldList.ForEach(field => _bufferedIDocRecord.Add(field.CurrentValue));
            }

            // Read returns true when a group boundary was hit, even if nothing was extracted. In
            // that case the caller sees a row with a null buffer.
            return anyFieldExtracted || skipRead;
        }

        /// <summary>
        /// The SAP IDoc .NET Provider uses specialized syntax to specify the filters that are applied on the client-side IDoc dataset.
        /// </summary>
        /// <param name="sapIDocFields">The specialized syntax is a keyword-value pair used to supplement the connection string.</param>
        public void ApplySAPIDocFields(SAPIDocFields sapIDocFields)
        {
            // Rules are attached only on an open connection. The constructor opens the connection
            // before calling this.
            if (_SAPIDocFileDbConnection.State != ConnectionState.Open)
            {
                return;
            }

            // Remove any multiline rules that may have been defined previously.

            foreach (var field in _SAPIDocFileDbConnection.ParserFieldList)
            {
                // Clear the repeating segment rules.
                field.RepeatingSegmentRule = null;
            }

            // If the SAP IDoc fields are not defined, we can just return.

            if (sapIDocFields == null)
            {
                return;
            }

            var control = _SAPIDocFileDbConnection.IDocControlSegment;

            // Attach each wanted field's rule to its parser field.

            foreach (var wanted in sapIDocFields.Fields)
            {
                // Wanted fields whose segment or field isn't in the parser tree are skipped
                // without an error.
                var segment = control.FindParserSegment(wanted.SegmentName);
                if (segment == null)
                {
                    continue;
                }
                var field = segment.GetField(wanted.FieldName);
                if (field == null)
                {
                    continue;
                }
                field.RepeatingSegmentRule = wanted;
            }
        }

        /// <summary>
        ///     The caller had used the Dispose() method inherited from the base class.  We will
        ///     close the reader and its connection.
        /// </summary>
        /// <param name="disposing">
        ///     True when called through Dispose(); false otherwise.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Closes the reader and its connection (and so any internal files).
                Close();
            }
            else
            {
                // Run our routine in case it was never run on the proper exit path (above).
                Clear();

                _SAPIDocFileDbConnection.Close();
            }
        }

        /// <summary>
        ///     Returns an enumerator that iterates through the SAPIDocFileDbDataReader.
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            // The reader is its own enumerator, so enumeration consumes the same stream that Read
            // does.
            return this;
        }

        /// <summary>
        ///     Same as BaseDictionary.GetEnumerator().Current.
        /// </summary>
        public object Current
        {
            get
            {
                // A fresh list is returned, so callers can't change the buffered record through
                // it.
                if (HasRows)
                {
                    var row = new List<string>();
                    foreach (var item in _bufferedIDocRecord)
                    {
                        row.Add(item);
                    }
                    return row;
                }

                throw new InvalidOperationException();
            }
        }

        /// <summary>
        ///     Same as BaseDictionary.GetEnumerator().MoveNext().
        /// </summary>
        public bool MoveNext()
        {
            //
            // Documentation for "Current" states:
            // "This method is implemented to support simple iteration and is discouraged for normal usage."
            //

            return Read();
        }

        /// <summary>
        ///     Same as BaseDictionary.GetEnumerator().Reset().
        /// </summary>
        public void Reset()
        {
            //
            // Documentation for "Current" states:
            // "Does not modify reader's position but instead allows for reiteration over the result set.
            // This is useful for notifying IEnumerable that the result set has changed,
            // and that any cached iteration is thereby no longer valid."
            // Essentially usage by IEnumerable.
            //

            _SAPIDocFileDbConnection.Close();
            _SAPIDocFileDbConnection.Open();
            ApplySAPIDocFields(_SAPIDocFileDbConnection.SAPIDocFields);
            _bufferedIDocRecord = null;
        }

        // Extracts the field values from this IDoc segment and updates the dataset
        // accordingly, i.e. if a field has already been found and the field specification 
        // indicates that only the first appearance of the field should be included in
        // the dataset do nothing.  On the other hand, if the field specification indicates
        // that the data for the field should be concatenated with that already in the
        // data set, concatenate.

        private bool ExtractFieldValuesFromBufferedLine(ParserSegment parserSegment)
        {
            bool foundAnyField = false;

            foreach (var field in parserSegment.Fields)
            {
                // Extract the characters from this field and trim off blanks on either side.
                var value = GetFieldValueFromBufferedLine(field);

                // With no rule attached, only the first value of a field in a group is kept.
                var concatenation = SegmentConcatenation.UseFirstSegmentOnly;
                var segmentSpecifier = field.RepeatingSegmentRule;
                MultilineRule multilineRule = null;
                if (segmentSpecifier != null)
                {
                    concatenation = segmentSpecifier.Concatenate;
                    multilineRule = segmentSpecifier.MultilineRule;
                }

                // The first-only check comes before rule evaluation, so later occurrences of the
                // field are never evaluated.
                if ((concatenation == SegmentConcatenation.UseFirstSegmentOnly) &&
                    (field.FirstSegmentFound))
                {
                    continue;
                }

                // A failing rule skips the field for this line only, and FirstSegmentFound stays
                // false, so a later line can still supply the value.
                if ((multilineRule != null) &&
                    (!EvaluateMultilineRule(multilineRule, parserSegment)))
                {
                    continue;
                }

                if (concatenation == SegmentConcatenation.UseFirstSegmentOnly)
                {
                    field.CurrentValue = value;
                }
                else
                {
                    // A separator is added only after an existing value. For example, "AB"
                    // followed by "CD" gives "AB CD". Other concatenation modes give "ABCD".
                    if ((concatenation == SegmentConcatenation.ConcatenateWithSpaces) &&
                        (field.CurrentValue != null))
                    {
                        field.CurrentValue += SingleSpace;
                    }
                    field.CurrentValue += value;
                }

                field.FirstSegmentFound = true;

                foundAnyField = true;
            }

            return foundAnyField;
        }

        /// <summary>
        /// Extracts, and returns, a specified field from an IDoc segment.
        /// </summary>
        /// <param name="parserSegment">The parser segment being processed.</param>
        /// <param name="fieldName">The name of the field to process.</param>
        /// <returns>The data in the parsed field.</returns>
        private string GetFieldValueFromBufferedLine(ParserSegment parserSegment, string fieldName)
        {
            if (parserSegment == null || string.IsNullOrWhiteSpace(fieldName))
            {
                return null;
            }
            var parserField = parserSegment.GetField(fieldName);
            if (parserField == null)
            {
                return null;
            }
            return GetFieldValueFromBufferedLine(parserField);
        }

        /// <summary>
        /// Extracts, and returns, a specified field from an IDoc segment.
        /// </summary>
        /// <param name="parserField">The parser field being processed.</param>
        /// <returns>The data in the parsed field.</returns>
        private string GetFieldValueFromBufferedLine(ParserField parserField)
        {
            // Position is 1-based. A field that starts at or past the end of the line yields null
            // rather than throwing. For example, Position 10 and Length 5 on an 11-character line
            // give the 2 characters at index 9.
            var index = parserField.Position - 1;
            var length = Math.Min(parserField.Length, _SAPIDocFileDbConnection.LineReader.BufferedLine.Length - index);
            if (length <= 0)
            {
                return null;
            }

            var value = _SAPIDocFileDbConnection.LineReader.BufferedLine.Substring(index, length);

            // Remove all leading and trailing spaces, i.e. "1234 " goes to
            // "1234"; "  1234" goes to "1234"; and "   12 34  " goes to
            // "12 34".

            return value.Trim();
        }

        /// <summary>
        ///     Returns true if a multiline rule evaluates to true.
        /// </summary>
        /// <param name="multilineRule">The rule to evaluate.</param>
        /// <param name="parserSegment">Segment from which to evaluate fields from.</param>
        /// <returns>
        ///     True if the combined rules evaluate to true; false, otherwise.
        /// </returns>
        private bool EvaluateMultilineRule(MultilineRule multilineRule, ParserSegment parserSegment)
        {
            // The seed is true for And and false for Or, so an empty And group passes and an empty
            // Or group fails.
            bool result = multilineRule.CombineWith == MultilineRule.CombiningOperator.And;

            foreach (RepeatingSegmentRule rule in multilineRule.Children)
            {
                bool newResult;
                if (rule is MultilineRule)
                {
                    newResult = EvaluateMultilineRule(rule as MultilineRule, parserSegment);
                }
                else if (rule is SimpleRule)
                {
                    newResult = EvaluateSimpleRule(rule as SimpleRule, parserSegment);
                }
                else
                {
                    // A child rule of any other type counts as false.
                    newResult = false;
                }

                if (multilineRule.CombineWith == MultilineRule.CombiningOperator.And)
                {
                    result = result && newResult;
                }
                else
                {
                    result = result || newResult;
                }
            }

            return result;
        }

        /// <summary>
        ///     This method's purpose is to evaluate the simple rule using the simple rule parameters and see
        ///     if the rule condition is properly met.
        /// </summary>
        /// <param name="simpleRule">The simple rule to evaluate.</param>
        /// <param name="parserSegment">The segment currently being processed.</param>
        /// <returns>True if the rule condition is met; false, otherwise.</returns>
        private bool EvaluateSimpleRule(SimpleRule simpleRule, ParserSegment parserSegment)
        {
            string parserFieldValue = null;

            // A condition on the current segment reads the raw line. A condition on another
            // segment reads that segment's accumulated CurrentValue. This comparison is exact, not
            // SegmentsEqual.
            if (simpleRule.SegmentName == parserSegment.Name)
            {
                // If condition is specified for _this_ segment...
                var field = parserSegment.GetField(simpleRule.FieldName);
                if (field == null)
                {
                    return false;
                }
                parserFieldValue = GetFieldValueFromBufferedLine(field);
            }
            else
            {
                var control = _SAPIDocFileDbConnection.IDocControlSegment;
                var segment = control.FindParserSegment(simpleRule.SegmentName);
                var field1 = segment == null ? null : segment.GetField(simpleRule.FieldName);
                if (field1 == null)
                {
                    return false;
                }
                parserFieldValue = field1.CurrentValue;
            }

            // A missing value is compared as an empty string. Numeric parsing of it fails, and the
            // rule evaluates to false.
            if (parserFieldValue == null)
            {
                parserFieldValue = EmptyString;
            }

            var result = false;
            switch (simpleRule.CriteriaType)
            {
                case SimpleRule.DataType.Float:
                    {
                        var ruleValue = 0f;
                        var fieldValue = 0f;

                        try
                        {
                            // Any parse failure, in either the criteria or the field value, makes
                            // the rule false instead of throwing. float.Parse and int.Parse use
                            // the current culture.
                            ruleValue = float.Parse(simpleRule.Criteria);
                            fieldValue = float.Parse(parserFieldValue);
                        }
                        catch
                        {
                            return false;
                        }

                        switch (simpleRule.Comparison)
                        {
                            case SimpleRule.Operator.Equal:
                                result = fieldValue == ruleValue;
                                break;
                            case SimpleRule.Operator.NotEqual:
                                result = fieldValue != ruleValue;
                                break;
                            case SimpleRule.Operator.LessThan:
                                result = fieldValue < ruleValue;
                                break;
                            case SimpleRule.Operator.GreaterThan:
                                result = fieldValue > ruleValue;
                                break;
                            case SimpleRule.Operator.LessThanOrEqual:
                                result = fieldValue <= ruleValue;
                                break;
                            case SimpleRule.Operator.GreaterThanOrEqual:
                                result = fieldValue >= ruleValue;
                                break;
                        }
                    }
                    break;
                case SimpleRule.DataType.Integer:
                    {
                        var ruleValue = 0;
                        var fieldValue = 0;
                        try
                        {
                            ruleValue = int.Parse(simpleRule.Criteria);
                            fieldValue = int.Parse(parserFieldValue);
                        }
                        catch
                        {
                            return false;
                        }

                        switch (simpleRule.Comparison)
                        {
                            case SimpleRule.Operator.Equal:
                                result = fieldValue == ruleValue;
                                break;
                            case SimpleRule.Operator.NotEqual:
                                result = fieldValue != ruleValue;
                                break;
                            case SimpleRule.Operator.LessThan:
                                result = fieldValue < ruleValue;
                                break;
                            case SimpleRule.Operator.GreaterThan:
                                result = fieldValue > ruleValue;
                                break;
                            case SimpleRule.Operator.LessThanOrEqual:
                                result = fieldValue <= ruleValue;
                                break;
                            case SimpleRule.Operator.GreaterThanOrEqual:
                                result = fieldValue >= ruleValue;
                                break;
                        }
                    }
                    break;
                case SimpleRule.DataType.String:
                    switch (simpleRule.Comparison)
                    {
                        case SimpleRule.Operator.Equal:
                            // String.Compare here is culture-sensitive and case-sensitive.
                            result = String.Compare(parserFieldValue, simpleRule.Criteria) == 0;
                            break;
                        case SimpleRule.Operator.NotEqual:
                            result = String.Compare(parserFieldValue, simpleRule.Criteria) != 0;
                            break;
                        case SimpleRule.Operator.LessThan:
                            result = String.Compare(parserFieldValue, simpleRule.Criteria) < 0;
                            break;
                        case SimpleRule.Operator.GreaterThan:
                            result = String.Compare(parserFieldValue, simpleRule.Criteria) > 0;
                            break;
                        case SimpleRule.Operator.LessThanOrEqual:
                            result = String.Compare(parserFieldValue, simpleRule.Criteria) <= 0;
                            break;
                        case SimpleRule.Operator.GreaterThanOrEqual:
                            result = String.Compare(parserFieldValue, simpleRule.Criteria) >= 0;
                            break;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Clearing _foundIDocType makes the next Read skip ahead to the IDoc type again.
        /// </summary>
        private void Clear()
        {
            if (_bufferedIDocRecord != null)
            {
                _bufferedIDocRecord.Clear();
            }
            _foundIDocType = false;
        }
    }
}
