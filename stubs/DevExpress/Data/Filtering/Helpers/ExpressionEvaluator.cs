// Stand-in for DevExpress.Data.Filtering.Helpers (DevExpress Data library, not served): evaluates filter criteria
// against an object through its property descriptors, and the clause kinds of the filter editor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering.Helpers
{
    public enum ClauseType
    {
        Equals, DoesNotEqual, Greater, GreaterOrEqual, Less, LessOrEqual, Between, NotBetween,
        Contains, DoesNotContain, BeginsWith, EndsWith, Like, NotLike, IsNull, IsNotNull
    }

    public class ExpressionEvaluator
    {
        private readonly PropertyDescriptorCollection _properties;
        private readonly CriteriaOperator _criteria;
        private readonly bool _caseSensitive;

        public ExpressionEvaluator(PropertyDescriptorCollection properties, CriteriaOperator criteria, bool caseSensitive)
        {
            _properties = properties;
            _criteria = criteria;
            _caseSensitive = caseSensitive;
        }

        /// <summary>Value of the criteria for the object; null criteria give true (no filter).</summary>
        public object Evaluate(object theObject)
        {
            return ReferenceEquals(_criteria, null) ? (object)true : Eval(_criteria, theObject);
        }

        /// <summary>True where the criteria hold for the object.</summary>
        public bool Fit(object theObject)
        {
            return Evaluate(theObject) as bool? == true;
        }

        private object Eval(CriteriaOperator op, object row)
        {
            var property = op as OperandProperty;
            if (property != null)
            {
                var descriptor = _properties == null ? null : _properties.Find(property.PropertyName, false);
                if (descriptor == null)
                    throw new InvalidOperationException("Property '" + property.PropertyName + "' not found.");
                var value = descriptor.GetValue(row);
                return value is DBNull ? null : value;
            }
            var operand = op as OperandValue;
            if (operand != null)
                return operand.Value;
            var group = op as GroupOperator;
            if (group != null)
            {
                bool or = group.OperatorType == GroupOperatorType.Or;
                foreach (var item in group.Operands)
                {
                    if (IsTrue(Eval(item, row)) == or)
                        return or;
                }
                return !or;
            }
            var unary = op as UnaryOperator;
            if (unary != null)
            {
                var value = Eval(unary.Operand, row);
                switch (unary.OperatorType)
                {
                    case UnaryOperatorType.IsNull: return value == null;
                    case UnaryOperatorType.Minus: return value == null ? null : (object)(-Convert.ToDecimal(value, CultureInfo.InvariantCulture));
                    default: return !IsTrue(value);
                }
            }
            var binary = op as BinaryOperator;
            if (binary != null)
                return EvalBinary(binary.OperatorType, Eval(binary.LeftOperand, row), Eval(binary.RightOperand, row));
            var inOperator = op as InOperator;
            if (inOperator != null)
            {
                var value = Eval(inOperator.LeftOperand, row);
                return inOperator.Operands.Any(item => IsTrue(EvalBinary(BinaryOperatorType.Equal, value, Eval(item, row))));
            }
            var between = op as BetweenOperator;
            if (between != null)
            {
                var value = Eval(between.TestExpression, row);
                return IsTrue(EvalBinary(BinaryOperatorType.GreaterOrEqual, value, Eval(between.BeginExpression, row)))
                       && IsTrue(EvalBinary(BinaryOperatorType.LessOrEqual, value, Eval(between.EndExpression, row)));
            }
            var function = op as FunctionOperator;
            if (function != null)
                return EvalFunction(function.OperatorType, function.Operands.Select(o => Eval(o, row)).ToArray());
            throw new NotSupportedException(op.GetType().Name + " is not evaluated.");
        }

        private static bool IsTrue(object value)
        {
            return value is bool && (bool)value;
        }

        private StringComparison Comparison
        {
            get { return _caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase; }
        }

        private object EvalFunction(FunctionOperatorType type, object[] args)
        {
            string first = args.Length > 0 && args[0] != null ? Convert.ToString(args[0], CultureInfo.InvariantCulture) : null;
            string second = args.Length > 1 && args[1] != null ? Convert.ToString(args[1], CultureInfo.InvariantCulture) : null;
            switch (type)
            {
                case FunctionOperatorType.Contains: return first != null && second != null && first.IndexOf(second, Comparison) >= 0;
                case FunctionOperatorType.StartsWith: return first != null && second != null && first.StartsWith(second, Comparison);
                case FunctionOperatorType.EndsWith: return first != null && second != null && first.EndsWith(second, Comparison);
                case FunctionOperatorType.IsNull: return args.Length == 1 ? args[0] == null : args[0] ?? args[1];
                case FunctionOperatorType.IsNullOrEmpty: return string.IsNullOrEmpty(first);
                case FunctionOperatorType.Upper: return first == null ? null : first.ToUpperInvariant();
                case FunctionOperatorType.Lower: return first == null ? null : first.ToLowerInvariant();
                case FunctionOperatorType.Len: return first == null ? null : (object)first.Length;
                case FunctionOperatorType.Trim: return first == null ? null : first.Trim();
                case FunctionOperatorType.Concat: return string.Concat(args);
                default: throw new NotSupportedException(type + " is not evaluated.");
            }
        }

        private object EvalBinary(BinaryOperatorType type, object left, object right)
        {
            switch (type)
            {
                case BinaryOperatorType.Plus:
                case BinaryOperatorType.Minus:
                    if (left == null || right == null)
                        return null;
                    if (left is string || right is string)
                        return string.Concat(left, right);
                    decimal l = Convert.ToDecimal(left, CultureInfo.InvariantCulture), r = Convert.ToDecimal(right, CultureInfo.InvariantCulture);
                    return type == BinaryOperatorType.Plus ? l + r : l - r;
                case BinaryOperatorType.Like:
                    if (left == null || right == null)
                        return false;
                    var pattern = "^" + Regex.Escape(Convert.ToString(right, CultureInfo.InvariantCulture)).Replace("%", ".*").Replace("_", ".") + "$";
                    return Regex.IsMatch(Convert.ToString(left, CultureInfo.InvariantCulture), pattern,
                                         (_caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase) | RegexOptions.Singleline);
            }
            if (left == null || right == null)
            {
                if (type == BinaryOperatorType.Equal)
                    return left == null && right == null;
                if (type == BinaryOperatorType.NotEqual)
                    return !(left == null && right == null);
                return false;
            }
            int compared = Compare(left, right);
            switch (type)
            {
                case BinaryOperatorType.Equal: return compared == 0;
                case BinaryOperatorType.NotEqual: return compared != 0;
                case BinaryOperatorType.Greater: return compared > 0;
                case BinaryOperatorType.Less: return compared < 0;
                case BinaryOperatorType.GreaterOrEqual: return compared >= 0;
                default: return compared <= 0;
            }
        }

        private int Compare(object left, object right)
        {
            if (IsNumber(left) && IsNumber(right))
                return Convert.ToDecimal(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(right, CultureInfo.InvariantCulture));
            if (left is string || right is string || left is char || right is char)
                return string.Compare(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), Comparison);
            if (left.GetType() != right.GetType())
            {
                if (left is Enum)
                    right = Enum.ToObject(left.GetType(), right);
                else
                    right = Convert.ChangeType(right, left.GetType(), CultureInfo.InvariantCulture);
            }
            var comparable = left as IComparable;
            if (comparable != null)
                return comparable.CompareTo(right);
            return Equals(left, right) ? 0 : 1;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is byte || value is decimal || value is double
                   || value is float || value is uint || value is ulong || value is ushort || value is sbyte;
        }
    }
}
