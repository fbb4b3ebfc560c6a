using System;
using System.Collections.Generic;
using System.Text;

namespace Seagull.Data.Core
{
    /// <summary>
    /// Splits a SELECT statement into the lists of SqlParserComponents:
    /// SELECT [DISTINCT|ALL] [TOP n] * | field, ... FROM table [[INNER|LEFT|RIGHT|FULL [OUTER]] JOIN table ON field op field]...
    /// [WHERE condition {AND|OR condition}...] [ORDER BY field [ASC|DESC], ...] [LIMIT n] [;]
    /// Field and table names may be dotted and wrapped in the field quotes; criteria are returned
    /// without their data quotes. On failure, FailurePoint tells which part was being read and
    /// ParserIndex where the text stopped making sense.
    /// </summary>
    public class SqlParser
    {
        private static readonly string[] ReservedWords = { "SELECT", "DISTINCT", "FROM", "WHERE", "ORDER", "BY", "AND", "OR", "NOT", "JOIN", "ON", "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "LIMIT" };

        private SqlParserComponents _components;
        private string _sql;
        private int _index;

        public bool ParseSelectStatement(SqlParserComponents components, out Exception exception)
        {
            exception = null;
            if (components == null)
            {
                exception = new ArgumentNullException("components");
                return false;
            }

            components.Clear();
            _components = components;
            _sql = components.SelectStatement ?? string.Empty;
            _index = 0;

            try
            {
                components.FailurePoint = SqlParserFailurePoint.Initial;
                if (!components.IsProperlyInitialized)
                    return Fail(components.InitializeErrorMessageForAssert);

                components.FailurePoint = SqlParserFailurePoint.SelectKeyword;
                if (!Keyword("SELECT"))
                    return Fail("SELECT expected");
                components.AllowDuplicates = !Keyword("DISTINCT");
                if (components.AllowDuplicates)
                    Keyword("ALL");
                if (Keyword("TOP"))
                {
                    int top;
                    if (!Number(out top))
                        return Fail("row count expected after TOP");
                    components.TopNRows = top;
                }

                components.FailurePoint = SqlParserFailurePoint.FieldNames;
                if (!ParseFieldList())
                    return false;

                components.FailurePoint = SqlParserFailurePoint.FromClause;
                if (!Keyword("FROM"))
                    return Fail("FROM expected");
                if (!ParseFromClause())
                    return false;

                components.FailurePoint = SqlParserFailurePoint.WhereClause;
                if (Keyword("WHERE") && !ParseWhereClause())
                    return false;

                components.FailurePoint = SqlParserFailurePoint.OrderByClause;
                if (Keyword("ORDER") && !(Keyword("BY") && ParseOrderByClause()))
                    return Fail("ORDER BY field list expected");

                components.FailurePoint = SqlParserFailurePoint.EndStatement;
                if (Keyword("LIMIT"))
                {
                    int limit;
                    if (!Number(out limit))
                        return Fail("row count expected after LIMIT");
                    components.TopNRows = limit;
                }
                Symbol(";");
                SkipWhiteSpace();
                if (_index < _sql.Length)
                    return Fail("end of statement expected");

                components.FailurePoint = SqlParserFailurePoint.None;
                components.ParserIndex = _index;
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                components.FailurePoint = SqlParserFailurePoint.ThrownException;
                return Fail(e.Message);
            }
        }

        private bool Fail(string message)
        {
            SkipWhiteSpace();
            _components.ParserIndex = _index;
            _components.ParserErrorMessage = message;
            return false;
        }

        #region clauses

        private bool ParseFieldList()
        {
            if (Symbol("*"))
                return true;
            do
            {
                List<string> parts;
                if (!NameParts(out parts))
                    return Fail("field name expected");
                _components.Fields.Add(MakeFieldName(parts));
            }
            while (Symbol(","));
            return true;
        }

        private bool ParseFromClause()
        {
            // The statements built from these components nest joins in parentheses:
            // ((A INNER JOIN B ON ...) INNER JOIN C ON ...)
            while (Symbol("(")) { }

            TableName table;
            if (!Table(out table))
                return Fail("table name expected");
            var tables = new List<TableName> { table };
            var first = new JoinTablesData { LeftTable = table, JoinMethod = JoinMethod.None };

            while (true)
            {
                JoinMethod method;
                if (Keyword("JOIN") || (Keyword("INNER") && Keyword("JOIN")))
                    method = JoinMethod.Inner;
                else if (Keyword("LEFT"))
                    method = JoinMethod.LeftOuter;
                else if (Keyword("RIGHT"))
                    method = JoinMethod.RightOuter;
                else if (Keyword("FULL"))
                    method = JoinMethod.FullOuter;
                else
                    break;
                if (method != JoinMethod.Inner)
                {
                    Keyword("OUTER");
                    if (!Keyword("JOIN"))
                        return Fail("JOIN expected");
                }

                TableName rightTable;
                if (!Table(out rightTable))
                    return Fail("table name expected");
                if (!Keyword("ON"))
                    return Fail("ON expected");

                List<string> leftParts, rightParts;
                var op = DbOperator.Equal;
                if (!NameParts(out leftParts) || !ComparisonOperator(out op) || !NameParts(out rightParts))
                    return Fail("join condition expected");
                while (Symbol(")")) { }

                var leftField = MakeFieldName(leftParts);
                var rightField = MakeFieldName(rightParts);
                _components.Joins.Add(new JoinTablesData
                {
                    LeftTable = FindTable(tables, leftField.TableName) ?? tables[tables.Count - 1],
                    LeftField = leftField,
                    RightTable = FindTable(new List<TableName> { rightTable }, rightField.TableName) ?? rightTable,
                    RightField = rightField,
                    JoinOperator = op,
                    JoinMethod = method,
                });
                tables.Add(rightTable);
            }

            while (Symbol(")")) { }
            if (_components.Joins.Count == 0)
                _components.Joins.Add(first);
            return true;
        }

        private bool ParseWhereClause()
        {
            while (true)
            {
                var openBrace = new StringBuilder();
                while (true)
                {
                    if (Symbol("("))
                        openBrace.Append("(");
                    else if (Keyword("NOT"))
                        openBrace.Append(openBrace.Length > 0 && openBrace[openBrace.Length - 1] != '(' ? " NOT" : "NOT");
                    else
                        break;
                }

                FieldName fieldName = null;
                string leftLiteral = string.Empty;
                List<string> parts;
                if (Literal(out leftLiteral))
                {
                    leftLiteral = _components.DataStartQuote + leftLiteral.Replace(_components.DataEndQuote, _components.DataEndQuote + _components.DataEndQuote) + _components.DataEndQuote;
                }
                else if (!NumberLiteral(out leftLiteral))
                {
                    // e.g. the "1 = 1" that stands for a query prompt left out
                    leftLiteral = string.Empty;
                    if (!NameParts(out parts))
                        return Fail("field name expected");
                    fieldName = MakeFieldName(parts);
                }

                DbOperator op;
                string criteria, secondCriteria = string.Empty;
                if (Keyword("IS"))
                {
                    op = Keyword("NOT") ? DbOperator.NotEqual : DbOperator.Equal;
                    if (!Keyword("NULL"))
                        return Fail("NULL expected");
                    criteria = "NULL";
                }
                else
                {
                    if (Keyword("NOT"))
                    {
                        if (!Keyword("LIKE"))
                            return Fail("LIKE expected");
                        op = DbOperator.NotLike;
                    }
                    else if (Keyword("LIKE"))
                        op = DbOperator.Like;
                    else if (Keyword("BETWEEN"))
                        op = DbOperator.Between;
                    else if (!ComparisonOperator(out op))
                        return Fail("operator expected");

                    if (!Value(out criteria))
                        return Fail("value expected");
                    if (op == DbOperator.Between && !(Keyword("AND") && Value(out secondCriteria)))
                        return Fail("second value of BETWEEN expected");
                }

                var closeBrace = new StringBuilder();
                while (Symbol(")"))
                    closeBrace.Append(")");

                var logicalOperator = Keyword("AND") ? LogicalOperator.And : Keyword("OR") ? LogicalOperator.Or : LogicalOperator.End;
                _components.Queries.Add(new QueryData(openBrace.ToString(), closeBrace.ToString(), fieldName, leftLiteral,
                    criteria, secondCriteria, op, logicalOperator));
                if (logicalOperator == LogicalOperator.End)
                    return true;
            }
        }

        private bool ParseOrderByClause()
        {
            do
            {
                List<string> parts;
                if (!NameParts(out parts))
                    return false;
                var direction = SortDirection.Ascending;
                if (Keyword("DESC"))
                    direction = SortDirection.Descending;
                else
                    Keyword("ASC");
                _components.OrderBy.Add(new SortData(MakeFieldName(parts), direction));
            }
            while (Symbol(","));
            return true;
        }

        #endregion

        #region tokens

        private FieldName MakeFieldName(List<string> parts)
        {
            string column = parts[parts.Count - 1];
            string table = parts.Count > 1 ? parts[parts.Count - 2] : string.Empty;
            string schema = parts.Count > 2 ? parts[parts.Count - 3] : string.Empty;
            return new FieldName(string.Empty, schema, table, column, _components.FieldStartQuote, _components.FieldEndQuote);
        }

        private bool Table(out TableName table)
        {
            table = null;
            List<string> parts;
            if (!NameParts(out parts) || parts.Count > 2)
                return false;
            table = new TableName(parts.Count == 2 ? parts[0] : string.Empty, parts[parts.Count - 1], _components.FieldStartQuote, _components.FieldEndQuote);
            return true;
        }

        private static TableName FindTable(List<TableName> tables, string name)
        {
            return string.IsNullOrEmpty(name) ? null : tables.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads a dotted name such as [dbo].[Orders].[Id]: each part is either wrapped in the
        /// field quotes (a doubled end quote stands for one) or a bare word that is not a keyword.
        /// </summary>
        private bool NameParts(out List<string> parts)
        {
            parts = new List<string>();
            int start = _index;
            do
            {
                SkipWhiteSpace();
                string part;
                char startQuote = _components.FieldStartQuoteFirstChar;
                if (startQuote != '\0' && _index < _sql.Length && _sql[_index] == startQuote)
                {
                    if (!Quoted(startQuote, _components.FieldEndQuoteFirstChar, out part))
                        break;
                }
                else
                {
                    int wordStart = _index;
                    while (_index < _sql.Length && IsWordChar(_sql[_index]))
                        _index++;
                    part = _sql.Substring(wordStart, _index - wordStart);
                    if (part.Length == 0 || Array.IndexOf(ReservedWords, part.ToUpperInvariant()) >= 0)
                    {
                        _index = wordStart;
                        break;
                    }
                }
                parts.Add(part);
            }
            while (_index < _sql.Length && _sql[_index] == '.' && ++_index > 0);

            if (parts.Count == 0 || parts.Count > 3 || (_index > 0 && _sql[_index - 1] == '.'))
            {
                _index = start;
                return false;
            }
            return true;
        }

        private bool Quoted(char startQuote, char endQuote, out string text)
        {
            var sb = new StringBuilder();
            text = null;
            for (int i = _index + 1; i < _sql.Length; i++)
            {
                if (_sql[i] != endQuote)
                {
                    sb.Append(_sql[i]);
                }
                else if (i + 1 < _sql.Length && _sql[i + 1] == endQuote)
                {
                    sb.Append(endQuote);
                    i++;
                }
                else
                {
                    _index = i + 1;
                    text = sb.ToString();
                    return true;
                }
            }
            return false;
        }

        private bool Literal(out string text)
        {
            text = null;
            SkipWhiteSpace();
            char quote = string.IsNullOrEmpty(_components.DataStartQuote) ? '\'' : _components.DataStartQuote[0];
            char endQuote = string.IsNullOrEmpty(_components.DataEndQuote) ? quote : _components.DataEndQuote[0];
            return _index < _sql.Length && _sql[_index] == quote && Quoted(quote, endQuote, out text);
        }

        /// <summary>A data-quoted string, or a bare value such as 12.5, ?Prompt or a field name.</summary>
        private bool Value(out string value)
        {
            if (Literal(out value))
                return true;
            int start = _index;
            while (_index < _sql.Length && (IsWordChar(_sql[_index]) || "?.-+:".IndexOf(_sql[_index]) >= 0))
                _index++;
            value = _sql.Substring(start, _index - start);
            return value.Length > 0;
        }

        private bool NumberLiteral(out string number)
        {
            SkipWhiteSpace();
            int start = _index;
            while (_index < _sql.Length && (char.IsDigit(_sql[_index]) || _sql[_index] == '.'))
                _index++;
            number = _sql.Substring(start, _index - start);
            if (number.Length > 0 && char.IsDigit(number[0]) && (_index == _sql.Length || !IsWordChar(_sql[_index])))
                return true;
            _index = start;
            return false;
        }

        private bool ComparisonOperator(out DbOperator op)
        {
            op = DbOperator.Equal;
            if (Symbol("<>") || Symbol("!="))
                op = DbOperator.NotEqual;
            else if (Symbol("<="))
                op = DbOperator.LessThanOrEqual;
            else if (Symbol(">="))
                op = DbOperator.GreaterThanOrEqual;
            else if (Symbol("<"))
                op = DbOperator.LessThan;
            else if (Symbol(">"))
                op = DbOperator.GreaterThan;
            else if (!Symbol("="))
                return false;
            return true;
        }

        private bool Number(out int number)
        {
            SkipWhiteSpace();
            int start = _index;
            while (_index < _sql.Length && char.IsDigit(_sql[_index]))
                _index++;
            return int.TryParse(_sql.Substring(start, _index - start), out number);
        }

        private bool Keyword(string keyword)
        {
            SkipWhiteSpace();
            if (string.Compare(_sql, _index, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            int end = _index + keyword.Length;
            if (end < _sql.Length && IsWordChar(_sql[end]))
                return false;
            _index = end;
            return true;
        }

        private bool Symbol(string symbol)
        {
            SkipWhiteSpace();
            if (string.CompareOrdinal(_sql, _index, symbol, 0, symbol.Length) != 0)
                return false;
            _index += symbol.Length;
            return true;
        }

        private void SkipWhiteSpace()
        {
            while (_index < _sql.Length && char.IsWhiteSpace(_sql[_index]))
                _index++;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#' || c == '@';
        }

        #endregion
    }
}
