/*
 * Describes one filter condition: optional braces, the field, a comparison operator with one
 * criterion (two for Between), and the logical operator that joins it to the next condition.
 * IsDataValid checks whether the criteria still hold text after FilterVariables has replaced the
 * prompt variables, and IsPrompted detects criteria that start with '?'. LiteralPrefix and
 * LiteralSuffix read a provider schema row that the constructor leaves null, so callers must set
 * ColumnInfo before relying on them.
 */
using System.Data;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core
{
	/// <summary>
	/// Values are implicit from Equal = 0 through Between = 14 and Error = 15. The aliases reuse
	/// these values, so reordering the first members shifts every number.
	/// </summary>
	public enum DbOperator {
		Equal, NotEqual, LessThan, GreaterThan, LessThanOrEqual, GreaterThanOrEqual,
		BeginsWith, DoesNotBeginWith, EndsWith, DoesNotEndWith, Contains, DoesNotContain, Like, NotLike, Between,
		Error,
		// Names the callers use for the members above.
		EQUAL = Equal, Equals = Equal, EqualTo = Equal, Identical = Equal,
		NOT_EQUAL = NotEqual, DoNotEquals = NotEqual,
		Lesser = LessThan, LESS_THAN = LessThan, Greater = GreaterThan, GRTR_THAN = GreaterThan,
		LesserOrEqual = LessThanOrEqual, LessThanEqual = LessThanOrEqual, LessThanEqualTo = LessThanOrEqual, LESS_THAN_EQUAL = LessThanOrEqual,
		GreaterOrEqual = GreaterThanOrEqual, GreaterThanEqual = GreaterThanOrEqual, GreaterThanEqualTo = GreaterThanOrEqual, GRTR_THAN_EQUAL = GreaterThanOrEqual,
		LIKE = Like, NOT_LIKE = NotLike
	}

    /// <summary>
    /// End is 0, so a default LogicalOperator is End.
    /// </summary>
    public enum LogicalOperator { End, And, Or }

    public class QueryData
	{
		public string             OpenBrace         { get; set; }
		public string             CloseBrace        { get; set; }
		public FieldName          FieldName         { get; set; }
		public string             LeftLiteral       { get; set; }
		public DataRow            ColumnInfo        { get; set; }
		public string             Criteria          { get; set; }
		public string             SecondCriteria    { get; set; }
		public DbOperator         Operator          { get; set; }
		public LogicalOperator    LogicalOperator   { get; set; }


		public QueryData(string openBrace, string closeBrace, FieldName fieldName,
			string leftLiteral, string criteria1, string criteria2, DbOperator op, LogicalOperator logicalOperator)
		{
			OpenBrace       = openBrace;
			CloseBrace      = closeBrace;
			this.FieldName  = fieldName;
			LeftLiteral     = leftLiteral;
			ColumnInfo      = null;
			Criteria        = criteria1;
			SecondCriteria  = criteria2;
			Operator        = op;
			this.LogicalOperator = logicalOperator;
		}


		//------------------------------
		// QueryData::IsDataValid
		//------------------------------
		public bool IsDataValid(FilterVariables filterVariables)
		{
			// A missing filterVariables is logged and counted as valid rather than rejecting the
			// condition.
			if (filterVariables == null) {
				new Log().Assert("null filterVariables");
				return true;
			}

			// A null criterion, or a null second criterion for Between, is likewise logged and
			// counted as valid; only blank text is treated as invalid.
			if (Criteria == null || (Operator == DbOperator.Between && SecondCriteria == null)) {
				new Log().Assert("empty criteria");
				return true;
			}

			// This shortcut needs a ColumnInfo whose prefix and suffix are both non-blank. When
			// ColumnInfo is null, both are empty and the checks below run.
			if (!string.IsNullOrWhiteSpace(LiteralPrefix) && !string.IsNullOrWhiteSpace(LiteralSuffix)) // it's a table name
				return true;

			if (string.IsNullOrWhiteSpace(Criteria))
				return false;

			// a filter exists for Operator BETWEEN if there is
			// some text in the next filter box:
			if (Operator == DbOperator.Between && string.IsNullOrWhiteSpace(SecondCriteria))
				return false;

			// first let's see if the filter has any prompt characters in it.
			// if there are, it'll be valid later, so we don't want to raise
			// an exception now:
			string tempFilter = string.Copy(Criteria);

			// The first call also escapes the apostrophes in the variables' stored entries. For
			// example, if Region was added with an empty replacement, "?Region" turns blank and
			// the condition is invalid; with no Region variable the text comes back unchanged and
			// stays valid.
			filterVariables.DoReplacements(ref tempFilter);

			if (string.IsNullOrWhiteSpace(tempFilter))
				return false;

			// Between also needs its second criterion to stay non-blank after replacement.
			if (Operator == DbOperator.Between) {
				tempFilter = string.Copy(SecondCriteria);

				filterVariables.DoReplacements(ref tempFilter);

				if (string.IsNullOrWhiteSpace(tempFilter))
					return false;
			}

			return true;
		}
		
		
		//------------------------------
		// QueryData::IsPrompted
		//------------------------------
		public bool IsPrompted {
			get {
				// Only the first character counts, and the second criterion is checked only for
				// Between.
				if (!string.IsNullOrEmpty(Criteria) && Criteria[0] == '?') {
					return true;
				}

				if (Operator == DbOperator.Between && !string.IsNullOrEmpty(SecondCriteria) && SecondCriteria[0] == '?') {
					return true;
				}

				return false;
			}
		}

        //------------------------------
        // QueryData::DbProviderDataType
        //------------------------------
        public int DbProviderDataType {
			get {
				// Without a field, the provider type reads as 0.
				if (FieldName == null)
					return 0;

				return FieldName.ProviderDataType;
			}
		}

        //------------------------------
        // QueryData::LiteralPrefix
        //------------------------------
        public string LiteralPrefix {
            get {
                if (ColumnInfo == null)
                    return string.Empty;

                string retVal;
                try {
                    // The DataRow indexer throws for a missing column, so the camel-case name is
                    // tried first, then the upper-case name, and "'" is returned when neither
                    // exists. A column holding DBNull gives null through the as cast.
                    retVal = ColumnInfo["LiteralPrefix"] as string;
                }
                catch {
                    try {
                        retVal = ColumnInfo["LITERAL_PREFIX"] as string;
                    }
                    catch {
                        return "'";
                    }
                }

                return retVal;
            }
        }

        //------------------------------
        // QueryData::LiteralSuffix
        //------------------------------
        public string LiteralSuffix {
            get {
                if (ColumnInfo == null)
                    return string.Empty;

                string retVal;
                try {
                    // Uses the same lookup order as LiteralPrefix and likewise falls back to a
                    // single quote when neither column exists.
                    retVal = ColumnInfo["LiteralSuffix"] as string;
                }
                catch {
                    try {
                        retVal = ColumnInfo["LITERAL_SUFFIX"] as string;
                    }
                    catch {
                        return "'";
                    }
                }

                return retVal;
            }
        }
    }
}
