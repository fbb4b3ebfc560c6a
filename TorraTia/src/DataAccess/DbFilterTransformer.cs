using System;
using System.Globalization;
using System.Linq;
using System.Text;
using DevExpress.Data.Filtering;
using TorraTia.Model;

namespace TorraTia.DataAccess
{
    /// <summary>
    /// Turns the filter of the filter editor (criteria text) into the WHERE clause of the record set's database and
    /// back. Fields are written as the database names them (quoted by the record set's syntax helper), values as
    /// its literals; a query prompt (?Name) stays as it is, for the record set's filter variables to replace.
    /// </summary>
    public class DbFilterTransformer
    {
        /// <summary>
        /// The clause in the other language; null when it can't be read.
        /// </summary>
        public string Execute(RecordSetDescriptor recordSet, string clause, TransformDirection direction)
        {
            return direction == TransformDirection.DevExpressToSql ? ToSql(recordSet, clause) : ToCriteria(recordSet, clause);
        }

        private static string ToSql(RecordSetDescriptor recordSet, string criteriaText)
        {
            CriteriaOperator criteria = CriteriaOperator.TryParse(criteriaText);
            return ReferenceEquals(criteria, null) ? null : Sql(recordSet, criteria);
        }

        private static string Sql(RecordSetDescriptor recordSet, CriteriaOperator criteria)
        {
            var property = criteria as OperandProperty;
            if (property != null)
            {
                ColumnDescriptor column = recordSet.FindColumn(property.PropertyName, null, true, true);
                return column != null ? column.QuotedEscapedFullName : recordSet.SyntaxHelper.QuoteName(property.PropertyName);
            }
            var value = criteria as OperandValue;
            if (value != null)
            {
                return Literal(recordSet, value.Value);
            }
            var unary = criteria as UnaryOperator;
            if (unary != null)
            {
                return unary.OperatorType == UnaryOperatorType.IsNull ? "(" + Sql(recordSet, unary.Operand) + " IS NULL)"
                    : unary.OperatorType == UnaryOperatorType.Minus ? "-" + Sql(recordSet, unary.Operand)
                    : "(NOT " + Sql(recordSet, unary.Operand) + ")";
            }
            var binary = criteria as BinaryOperator;
            if (binary != null)
            {
                string op = binary.OperatorType == BinaryOperatorType.Equal ? "=" : binary.OperatorType == BinaryOperatorType.NotEqual ? "<>"
                    : binary.OperatorType == BinaryOperatorType.Greater ? ">" : binary.OperatorType == BinaryOperatorType.Less ? "<"
                    : binary.OperatorType == BinaryOperatorType.GreaterOrEqual ? ">=" : binary.OperatorType == BinaryOperatorType.LessOrEqual ? "<="
                    : binary.OperatorType == BinaryOperatorType.Like ? "LIKE" : binary.OperatorType == BinaryOperatorType.Plus ? "+" : "-";
                return "(" + Sql(recordSet, binary.LeftOperand) + " " + op + " " + Sql(recordSet, binary.RightOperand) + ")";
            }
            var group = criteria as GroupOperator;
            if (group != null)
            {
                return "(" + string.Join(group.OperatorType == GroupOperatorType.Or ? " OR " : " AND ", group.Operands.Select(o => Sql(recordSet, o))) + ")";
            }
            var function = criteria as FunctionOperator;
            if (function != null && function.Operands.Count == 2 && function.Operands[1] is OperandValue)
            {
                string text = Convert.ToString(((OperandValue)function.Operands[1]).Value, CultureInfo.InvariantCulture);
                string wildcard = recordSet.SyntaxHelper.DataWildcard;
                string pattern = function.OperatorType == FunctionOperatorType.StartsWith ? text + wildcard
                    : function.OperatorType == FunctionOperatorType.EndsWith ? wildcard + text : wildcard + text + wildcard;
                return "(" + Sql(recordSet, function.Operands[0]) + " LIKE " + Literal(recordSet, pattern) + ")";
            }
            if (function != null && function.OperatorType == FunctionOperatorType.IsNull && function.Operands.Count == 1)
            {
                return "(" + Sql(recordSet, function.Operands[0]) + " IS NULL)";
            }
            var inOperator = criteria as InOperator;
            if (inOperator != null)
            {
                return "(" + Sql(recordSet, inOperator.LeftOperand) + " IN (" + string.Join(", ", inOperator.Operands.Select(o => Sql(recordSet, o))) + "))";
            }
            var between = criteria as BetweenOperator;
            if (between != null)
            {
                return "(" + Sql(recordSet, between.TestExpression) + " BETWEEN " + Sql(recordSet, between.BeginExpression) + " AND " + Sql(recordSet, between.EndExpression) + ")";
            }
            throw new NotSupportedException(criteria.ToString());
        }

        private static string Literal(RecordSetDescriptor recordSet, object value)
        {
            if (value == null)
            {
                return "NULL";
            }
            var text = value as string;
            if (text != null)
            {
                return text.StartsWith(recordSet.SyntaxHelper.QueryPromptPrefix) ? text
                    : recordSet.SyntaxHelper.DataStartQuote + text.Replace(recordSet.SyntaxHelper.DataStartQuote, recordSet.SyntaxHelper.DataStartQuote + recordSet.SyntaxHelper.DataStartQuote) + recordSet.SyntaxHelper.DataEndQuote;
            }
            if (value is DateTime)
            {
                return Literal(recordSet, ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The clause's quoted names (a dotted chain like "t"."c") become the editor's fields ([t.c]); the rest of a
        /// WHERE clause is already criteria text.
        /// </summary>
        private static string ToCriteria(RecordSetDescriptor recordSet, string whereClause)
        {
            string begin = recordSet.SyntaxHelper.BeginQuote, end = recordSet.SyntaxHelper.EndQuote;
            var text = new StringBuilder();
            int i = 0;
            while (i < whereClause.Length)
            {
                if (whereClause[i] == '\'')
                {
                    int close = whereClause.IndexOf('\'', i + 1);
                    while (close >= 0 && close + 1 < whereClause.Length && whereClause[close + 1] == '\'')
                    {
                        close = whereClause.IndexOf('\'', close + 2);
                    }
                    close = close < 0 ? whereClause.Length - 1 : close;
                    text.Append(whereClause, i, close - i + 1);
                    i = close + 1;
                }
                else if (begin.Length > 0 && string.CompareOrdinal(whereClause, i, begin, 0, begin.Length) == 0)
                {
                    var names = new StringBuilder();
                    do
                    {
                        int close = whereClause.IndexOf(end, i + begin.Length, StringComparison.Ordinal);
                        if (close < 0)
                        {
                            return null;
                        }
                        names.Append(names.Length > 0 ? "." : string.Empty).Append(whereClause, i + begin.Length, close - i - begin.Length);
                        i = close + end.Length;
                        if (i < whereClause.Length && whereClause[i] == '.')
                        {
                            i++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    while (true);
                    text.Append('[').Append(names).Append(']');
                }
                else
                {
                    text.Append(whereClause[i++]);
                }
            }
            CriteriaOperator criteria = CriteriaOperator.TryParse(text.ToString());
            return ReferenceEquals(criteria, null) ? null : criteria.ToString();
        }
    }
}
