// Stand-in for DevExpress.Data.Filtering (DevExpress Data library, not served): the operator kinds and the text
// form of filter criteria ("[Name] = 'x' And Contains([Text], 'y')"), parsed by CriteriaOperator.Parse and written
// back by ToString.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like, Plus, Minus }

    public enum UnaryOperatorType { Not, IsNull, Minus }

    public enum GroupOperatorType { And, Or }

    public enum FunctionOperatorType { Custom, Contains, StartsWith, EndsWith, IsNull, IsNullOrEmpty, Upper, Lower, Len, Trim, Concat }

    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message) : base(message)
        {
        }
    }

    public abstract partial class CriteriaOperator
    {
        /// <summary>Parses criteria text; null or blank text gives null.</summary>
        public static CriteriaOperator Parse(string criteria)
        {
            if (string.IsNullOrWhiteSpace(criteria))
                return null;
            var parser = new CriteriaParser(criteria);
            var result = parser.ParseOr();
            parser.SkipBlanks();
            if (!parser.AtEnd)
                throw parser.Error("unexpected text");
            return result;
        }

        /// <summary>As Parse, but text that does not parse gives null.</summary>
        public static CriteriaOperator TryParse(string criteria)
        {
            try
            {
                return Parse(criteria);
            }
            catch (CriteriaParserException)
            {
                return null;
            }
        }

        public static string ToString(CriteriaOperator criteria)
        {
            return ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString();
        }

        public override string ToString()
        {
            var property = this as OperandProperty;
            if (property != null)
                return "[" + property.PropertyName + "]";
            var value = this as OperandValue;
            if (value != null)
                return FormatValue(value.Value);
            var unary = this as UnaryOperator;
            if (unary != null)
            {
                switch (unary.OperatorType)
                {
                    case UnaryOperatorType.IsNull: return Wrap(unary.Operand) + " Is Null";
                    case UnaryOperatorType.Minus: return "-" + Wrap(unary.Operand);
                    default: return "Not " + Wrap(unary.Operand);
                }
            }
            var binary = this as BinaryOperator;
            if (binary != null)
                return Wrap(binary.LeftOperand) + " " + BinaryText[binary.OperatorType] + " " + Wrap(binary.RightOperand);
            var group = this as GroupOperator;
            if (group != null)
                return string.Join(group.OperatorType == GroupOperatorType.Or ? " Or " : " And ", group.Operands.Select(Wrap));
            var function = this as FunctionOperator;
            if (function != null)
                return function.OperatorType + "(" + string.Join(", ", function.Operands.Select(o => ToString(o))) + ")";
            var inOperator = this as InOperator;
            if (inOperator != null)
                return Wrap(inOperator.LeftOperand) + " In (" + string.Join(", ", inOperator.Operands.Select(o => ToString(o))) + ")";
            var between = this as BetweenOperator;
            if (between != null)
                return Wrap(between.TestExpression) + " Between(" + ToString(between.BeginExpression) + ", " + ToString(between.EndExpression) + ")";
            return GetType().Name;
        }

        internal static readonly Dictionary<BinaryOperatorType, string> BinaryText = new Dictionary<BinaryOperatorType, string>
        {
            { BinaryOperatorType.Equal, "=" }, { BinaryOperatorType.NotEqual, "<>" }, { BinaryOperatorType.Greater, ">" },
            { BinaryOperatorType.Less, "<" }, { BinaryOperatorType.LessOrEqual, "<=" }, { BinaryOperatorType.GreaterOrEqual, ">=" },
            { BinaryOperatorType.Like, "Like" }, { BinaryOperatorType.Plus, "+" }, { BinaryOperatorType.Minus, "-" },
        };

        private static string Wrap(CriteriaOperator operand)
        {
            bool compound = operand is GroupOperator || operand is BinaryOperator || operand is InOperator
                            || operand is BetweenOperator || (operand is UnaryOperator && ((UnaryOperator)operand).OperatorType != UnaryOperatorType.Minus);
            return compound ? "(" + ToString(operand) + ")" : ToString(operand);
        }

        private static string FormatValue(object value)
        {
            if (value == null)
                return "null";
            if (value is string)
                return "'" + ((string)value).Replace("'", "''") + "'";
            if (value is bool)
                return (bool)value ? "True" : "False";
            if (value is Guid)
                return "{" + value + "}";
            if (value is DateTime)
            {
                var date = (DateTime)value;
                return "#" + date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#";
            }
            if (value is char)
                return "'" + value + "'c";
            var formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : "'" + value.ToString().Replace("'", "''") + "'";
        }
    }

    /// <summary>Recursive-descent reader of the criteria language.</summary>
    internal class CriteriaParser
    {
        private readonly string _text;
        private int _pos;

        public CriteriaParser(string text)
        {
            _text = text;
        }

        public bool AtEnd
        {
            get { return _pos >= _text.Length; }
        }

        public CriteriaParserException Error(string message)
        {
            return new CriteriaParserException(string.Format("Criteria '{0}' at {1}: {2}", _text, _pos, message));
        }

        public void SkipBlanks()
        {
            while (!AtEnd && char.IsWhiteSpace(_text[_pos]))
                _pos++;
        }

        private bool Symbol(string symbol)
        {
            SkipBlanks();
            if (string.CompareOrdinal(_text, _pos, symbol, 0, symbol.Length) != 0)
                return false;
            _pos += symbol.Length;
            return true;
        }

        private bool Word(string word)
        {
            SkipBlanks();
            int end = _pos + word.Length;
            if (end > _text.Length || string.Compare(_text, _pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            if (end < _text.Length && (char.IsLetterOrDigit(_text[end]) || _text[end] == '_'))
                return false;
            _pos = end;
            return true;
        }

        private void Expect(string symbol)
        {
            if (!Symbol(symbol))
                throw Error("'" + symbol + "' expected");
        }

        public CriteriaOperator ParseOr()
        {
            var operands = new List<CriteriaOperator> { ParseAnd() };
            while (Word("Or") || Symbol("||"))
                operands.Add(ParseAnd());
            return operands.Count == 1 ? operands[0] : new GroupOperator(GroupOperatorType.Or, operands.ToArray());
        }

        private CriteriaOperator ParseAnd()
        {
            var operands = new List<CriteriaOperator> { ParseNot() };
            while (Word("And") || Symbol("&&"))
                operands.Add(ParseNot());
            return operands.Count == 1 ? operands[0] : new GroupOperator(GroupOperatorType.And, operands.ToArray());
        }

        private CriteriaOperator ParseNot()
        {
            int start = _pos;
            if (Word("Not") || (Symbol("!") && !Symbol("=")))
                return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
            _pos = start;
            return ParseComparison();
        }

        private CriteriaOperator ParseComparison()
        {
            var left = ParseAdditive();
            if (Symbol("==") || Symbol("="))
                return new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Equal);
            if (Symbol("<>") || Symbol("!="))
                return new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.NotEqual);
            if (Symbol("<="))
                return new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.LessOrEqual);
            if (Symbol(">="))
                return new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.GreaterOrEqual);
            if (Symbol("<"))
                return new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Less);
            if (Symbol(">"))
                return new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Greater);
            if (Word("Like"))
                return new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Like);
            if (Word("Is"))
            {
                bool negate = Word("Not");
                if (!Word("Null"))
                    throw Error("'Null' expected");
                var isNull = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return negate ? new UnaryOperator(UnaryOperatorType.Not, isNull) : (CriteriaOperator)isNull;
            }
            int start = _pos;
            bool not = Word("Not");
            if (Word("In"))
            {
                var inOperator = new InOperator(left, ParseList().ToArray());
                return not ? new UnaryOperator(UnaryOperatorType.Not, inOperator) : (CriteriaOperator)inOperator;
            }
            if (Word("Like"))
            {
                var like = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Like);
                return not ? new UnaryOperator(UnaryOperatorType.Not, like) : (CriteriaOperator)like;
            }
            if (Word("Between"))
            {
                var bounds = ParseList();
                if (bounds.Count != 2)
                    throw Error("Between takes two values");
                var between = new BetweenOperator(left, bounds[0], bounds[1]);
                return not ? new UnaryOperator(UnaryOperatorType.Not, between) : (CriteriaOperator)between;
            }
            _pos = start;
            return left;
        }

        private CriteriaOperator ParseAdditive()
        {
            var left = ParseUnary();
            while (true)
            {
                if (Symbol("+"))
                    left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Plus);
                else if (Symbol("-"))
                    left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Minus);
                else
                    return left;
            }
        }

        private CriteriaOperator ParseUnary()
        {
            if (Symbol("-"))
            {
                var operand = ParseUnary();
                var value = operand as OperandValue;
                if (value != null && value.Value is decimal)
                    return new OperandValue(-(decimal)value.Value);
                if (value != null && value.Value is int)
                    return new OperandValue(-(int)value.Value);
                if (value != null && value.Value is double)
                    return new OperandValue(-(double)value.Value);
                return new UnaryOperator(UnaryOperatorType.Minus, operand);
            }
            return ParsePrimary();
        }

        private List<CriteriaOperator> ParseList()
        {
            Expect("(");
            var items = new List<CriteriaOperator>();
            if (Symbol(")"))
                return items;
            do
            {
                items.Add(ParseOr());
            }
            while (Symbol(","));
            Expect(")");
            return items;
        }

        private string ReadUntil(char end)
        {
            int close = _text.IndexOf(end, _pos);
            if (close < 0)
                throw Error("'" + end + "' expected");
            string result = _text.Substring(_pos, close - _pos);
            _pos = close + 1;
            return result;
        }

        private CriteriaOperator ParsePrimary()
        {
            SkipBlanks();
            if (AtEnd)
                throw Error("operand expected");
            char c = _text[_pos];
            if (c == '(')
            {
                _pos++;
                var inner = ParseOr();
                Expect(")");
                return inner;
            }
            if (c == '[')
            {
                _pos++;
                return new OperandProperty(ReadUntil(']'));
            }
            if (c == '\'')
            {
                var text = new StringBuilder();
                _pos++;
                while (true)
                {
                    if (AtEnd)
                        throw Error("unterminated string");
                    if (_text[_pos] == '\'')
                    {
                        if (_pos + 1 < _text.Length && _text[_pos + 1] == '\'')
                        {
                            text.Append('\'');
                            _pos += 2;
                            continue;
                        }
                        _pos++;
                        break;
                    }
                    text.Append(_text[_pos++]);
                }
                if (text.Length == 1 && !AtEnd && _text[_pos] == 'c')
                {
                    _pos++;
                    return new OperandValue(text[0]);
                }
                return new OperandValue(text.ToString());
            }
            if (c == '#')
            {
                _pos++;
                string date = ReadUntil('#');
                DateTime value;
                if (!DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                    throw Error("bad date");
                return new OperandValue(value);
            }
            if (c == '{')
            {
                _pos++;
                Guid guid;
                if (!Guid.TryParse(ReadUntil('}'), out guid))
                    throw Error("bad guid");
                return new OperandValue(guid);
            }
            if (c == '?')
            {
                _pos++;
                while (!AtEnd && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                    _pos++;
                return new OperandValue(null);
            }
            if (char.IsDigit(c) || c == '.')
            {
                int start = _pos;
                while (!AtEnd && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                    _pos++;
                string number = _text.Substring(start, _pos - start);
                if (!AtEnd && char.IsLetter(_text[_pos]))
                {
                    char suffix = char.ToLowerInvariant(_text[_pos++]);
                    switch (suffix)
                    {
                        case 'm': return new OperandValue(decimal.Parse(number, CultureInfo.InvariantCulture));
                        case 'f': return new OperandValue(float.Parse(number, CultureInfo.InvariantCulture));
                        case 'l': return new OperandValue(long.Parse(number, CultureInfo.InvariantCulture));
                        default: return new OperandValue(double.Parse(number, CultureInfo.InvariantCulture));
                    }
                }
                int integer;
                if (number.IndexOf('.') < 0 && int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
                    return new OperandValue(integer);
                double real;
                if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                    throw Error("bad number");
                return new OperandValue(real);
            }
            if (char.IsLetter(c) || c == '_')
            {
                int start = _pos;
                while (!AtEnd && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_' || _text[_pos] == '.'))
                    _pos++;
                string name = _text.Substring(start, _pos - start);
                if (string.Equals(name, "True", StringComparison.OrdinalIgnoreCase))
                    return new OperandValue(true);
                if (string.Equals(name, "False", StringComparison.OrdinalIgnoreCase))
                    return new OperandValue(false);
                if (string.Equals(name, "Null", StringComparison.OrdinalIgnoreCase))
                    return new OperandValue(null);
                SkipBlanks();
                if (!AtEnd && _text[_pos] == '(')
                {
                    FunctionOperatorType type;
                    if (!Enum.TryParse(name, true, out type) || type == FunctionOperatorType.Custom)
                        throw Error("unknown function " + name);
                    return new FunctionOperator(type, ParseList().ToArray());
                }
                return new OperandProperty(name);
            }
            throw Error("unexpected '" + c + "'");
        }
    }
}
