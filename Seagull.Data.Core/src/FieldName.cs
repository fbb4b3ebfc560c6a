/*
 * FieldName holds a column name with optional record set, schema and table parts plus start and
 * end quote strings, and renders it as plain dotted paths or as quoted, escaped paths built with
 * the base class's QuoteAndEscape. RelevantPart selects how much of the path DisplayName and
 * DisplayNameWithoutBrackets show. The fully qualified quoted form is cached and rebuilt whenever
 * GetHashCode changes. Equality and hashing use only record set, table and column, so schema,
 * quotes, ProviderDataType and FieldKey never affect them.
 */
using System.Text;
using System;

namespace Seagull.Data.Core
{
    public class FieldName: QuotedNameBase
    {
        public const int NoProviderDataType = 0;

        private const string PathSeparator = ".";

        /// <summary>
        /// Cached result of FullyQualifiedWithQuotesEscaped, paired with the GetHashCode value that
        /// was current when it was built.
        /// </summary>
        private string _fullyQualifiedValue;
        private int _fullyQualifiedHash;

        public String SchemaName { get; set; }

        public String RecordSetName { get; set; }

        public String TableName { get; set; }

        public String ColumnName { get { return Name; } set { Name = value; } }

        public int   ProviderDataType { get; set; }

        public FieldKey FieldKey { get; set; }

        public RelevantFieldNamePart RelevantPart { get; set; }

        public String DisplayName
        {
            get
            {
                // A Table part with an empty table name falls back to the column alone;
                // Uninitialized and any other value give the fully qualified form.
                switch (RelevantPart)
                {
                    case RelevantFieldNamePart.Table:
                        if (!string.IsNullOrEmpty(TableName))
                            return TableQuotedAndEscaped + PathSeparator + ColumnNameQuotedAndEscaped;
                        return ColumnNameQuotedAndEscaped;
                    case RelevantFieldNamePart.Column:
                        return ColumnNameQuotedAndEscaped;
                    default:
                        return FullyQualifiedWithQuotesEscaped;
                }
            }
        }

        public string TableAndColumnQualifiedWithQuotesEscaped
        {
            get
            {
                // ExpectedStringLength only presizes the builder and does not limit the result.
                var buf = new StringBuilder(ExpectedStringLength);

                // Uses IsNullOrWhiteSpace, so a whitespace-only table name is left out here,
                // though DisplayName (IsNullOrEmpty) would still quote it.
                if (!string.IsNullOrWhiteSpace(TableName))
                {
                    buf.Append(TableQuotedAndEscaped);
                    buf.Append(PathSeparator);
                }

                buf.Append(ColumnNameQuotedAndEscaped);

                return buf.ToString();
            }
        }

        public string FullyQualifiedWithQuotesEscaped
        {
            get
            {
                var currentHashCode = GetHashCode();

                // Rebuilds on first use or when record set, table or column changed since the last
                // build, because those parts are what the hash covers.
                if (string.IsNullOrEmpty(_fullyQualifiedValue) || currentHashCode != _fullyQualifiedHash)
                {
                    var buf = new StringBuilder(ExpectedStringLength);

                    // SchemaName wins over RecordSetName, so at most one prefix is written: with
                    // schema "dbo", record set "rs", table "T" and column "C", the parts are dbo,
                    // T and C, each quoted and joined by dots.
                    if (!string.IsNullOrWhiteSpace(SchemaName))
                    {
                        buf.Append(QuoteAndEscape(SchemaName));
                        buf.Append(PathSeparator);
                    }
                    else if (!string.IsNullOrWhiteSpace(RecordSetName))
                    {
                        buf.Append(QuoteAndEscape(RecordSetName));
                        buf.Append(PathSeparator);
                    }
                    if (!string.IsNullOrWhiteSpace(TableName))
                    {
                        buf.Append(TableQuotedAndEscaped);
                        buf.Append(PathSeparator);
                    }
                    buf.Append(ColumnNameQuotedAndEscaped);

                    _fullyQualifiedValue = buf.ToString();
                    _fullyQualifiedHash = currentHashCode;
                }

                return _fullyQualifiedValue;
            }
        }

        public string ColumnNameQuotedAndEscaped
        {
            get
            {
                return QuoteAndEscape(ColumnName);
            }
        }

        public string TableQuotedAndEscaped
        {
            get
            {
                return QuoteAndEscape(TableName);
            }
        }

        public string DisplayNameWithoutBrackets
        {
            get
            {
                switch (RelevantPart)
                {
                    case RelevantFieldNamePart.Table:
                        if (!string.IsNullOrEmpty(TableName))
                            return TableName + PathSeparator + ColumnName;
                        return ColumnName;
                    case RelevantFieldNamePart.Column:
                        return ColumnName;
                    default:
                        // Joins all three raw parts even when some are null or empty: record set
                        // null, table "T", column "C" gives ".T.C".
                        return RecordSetName + PathSeparator + TableName + PathSeparator + ColumnName;
                }
            }
        }
        /// <summary>
        /// RelevantPart starts as Uninitialized, so DisplayName returns the fully qualified form
        /// until a caller sets it.
        /// </summary>
        public FieldName(string recordSet, string tableName, string columnName, string startQuoteChar, string endQuoteChar)
        {
            RecordSetName = recordSet;
            TableName = tableName;
            ColumnName = columnName;
            FieldStartQuoteChar = startQuoteChar;
            FieldEndQuoteChar = endQuoteChar;
            RelevantPart = RelevantFieldNamePart.Uninitialized;
        }

        public FieldName(string recordSet, string tableName, string columnName, 
                         char startQuoteChar, char endQuoteChar)
        {
            RecordSetName = recordSet;
            TableName = tableName;
            ColumnName = columnName;
            // The char overloads wrap each quote character in a one-character string, matching the
            // string overloads.
            FieldStartQuoteChar = new string(startQuoteChar, 1);
            FieldEndQuoteChar = new string(endQuoteChar, 1);
            RelevantPart = RelevantFieldNamePart.Uninitialized;
        }

        public FieldName(string recordSet, string schemaName, string tableName, string columnName, 
                         string startQuoteChar, string endQuoteChar)
        {
            RecordSetName = recordSet;
            SchemaName = schemaName;
            TableName = tableName;
            ColumnName = columnName;
            FieldStartQuoteChar = startQuoteChar;
            FieldEndQuoteChar = endQuoteChar;
            RelevantPart = RelevantFieldNamePart.Uninitialized;
        }

        public FieldName(string recordSet, string schemaName, string tableName, string columnName,
                         char startQuoteChar, char endQuoteChar)
        {
            RecordSetName = recordSet;
            SchemaName = schemaName;
            TableName = tableName;
            ColumnName = columnName;
            FieldStartQuoteChar = new string(startQuoteChar, 1);
            FieldEndQuoteChar = new string(endQuoteChar, 1);
            RelevantPart = RelevantFieldNamePart.Uninitialized;
        }

        /// <summary>
        /// MemberwiseClone also copies the cached qualified string and its hash, so the copy reuses
        /// that cache until one of its hashed names changes.
        /// </summary>
        public FieldName ShallowCopy()
        {
            return (FieldName)MemberwiseClone();
        }

        public string ToStringEscapeIfNeeded()
        {
            // A dot inside a part would make the plain dotted path ambiguous, so the quoted form
            // is returned instead: table "a.b" with column "c" would otherwise print as "a.b.c".
            // SchemaName is not checked here.
            if ((RecordSetName != null && RecordSetName.Contains(PathSeparator)) ||
                (TableName != null && TableName.Contains(PathSeparator)) ||
                (ColumnName != null && ColumnName.Contains(PathSeparator)))
                return FullyQualifiedWithQuotesEscaped;
            else
                return ToStringWithPath();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || (!(obj is FieldName)))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Ordinal string equality on the three name parts; two nulls compare equal.
            return ((FieldName)obj).RecordSetName == RecordSetName &&
                   ((FieldName)obj).TableName == TableName &&
                   ((FieldName)obj).ColumnName == ColumnName;
        }

        public override int GetHashCode()
        {
            // The tab keeps part boundaries apart, so ("ab","c") and ("a","bc") hash different
            // strings; null parts concatenate as empty.
            return (RecordSetName + "\t" + TableName + "\t" + ColumnName).GetHashCode();
        }

        public override string ToString()
        {
            return ToStringWithPath();
        }

        private string ToStringWithPath()
        {
            // Once a record set is present the table slot is always written, so record set "rs",
            // no table and column "C" give "rs..C".
            if (!string.IsNullOrWhiteSpace(RecordSetName))
                return RecordSetName + PathSeparator + TableName + PathSeparator + ColumnName;
            if (!string.IsNullOrWhiteSpace(TableName))
                return TableName + PathSeparator + ColumnName;
            return ColumnName;
        }
    }
}
