using System;
using System.Collections.Generic;
using System.Globalization;
using DevExpress.Data.Filtering;
using Seagull.Framework.Utility;
using TorraTia.DataAccess;
using TorraTia.Utility;

namespace TorraTia.Model
{
    /// <summary>
    /// Checks a filter against its record set: collects the fields a filter names and the values they are
    /// compared with, finds each field among the record set's selected columns, and reports fields it doesn't have
    /// and values that don't fit a field's type (query prompts are taken as they are).
    /// </summary>
    public class ColumnAssistant
    {
        private readonly RecordSetDescriptor _recordSet;
        private readonly List<KeyValuePair<string, object>> _comparisons = new List<KeyValuePair<string, object>>();
        private readonly Dictionary<string, ColumnDescriptor> _columns = new Dictionary<string, ColumnDescriptor>();

        public ColumnAssistant(RecordSetDescriptor recordSet)
        {
            _recordSet = recordSet;
        }

        public void Reset()
        {
            _comparisons.Clear();
            _columns.Clear();
        }

        /// <summary>
        /// The walker's visit: a comparison of a field with a value is noted (a field alone with no value); the walk
        /// goes on.
        /// </summary>
        public bool CollectNamesAndValues(DevExpressCriteriaWalker walker, CriteriaOperator criteria, object[] args)
        {
            var binary = criteria as BinaryOperator;
            if (binary != null && binary.LeftOperand is OperandProperty)
            {
                var value = binary.RightOperand as OperandValue;
                _comparisons.Add(new KeyValuePair<string, object>(((OperandProperty)binary.LeftOperand).PropertyName, value == null ? null : value.Value));
            }
            return false;
        }

        public void MapColumns()
        {
            foreach (var comparison in _comparisons)
            {
                if (!_columns.ContainsKey(comparison.Key))
                {
                    _columns[comparison.Key] = _recordSet.FindColumn(comparison.Key, null, true, true);
                }
            }
        }

        /// <summary>
        /// Adds an error for each field the record set lacks and each value that doesn't fit; true when there is none.
        /// </summary>
        public bool? Validate(List<FilterColumnError> errors)
        {
            foreach (var comparison in _comparisons)
            {
                ColumnDescriptor column = _columns[comparison.Key];
                if (column == null)
                {
                    errors.Add(new FilterColumnError(FilterErrorType.NoMapping, comparison.Key));
                }
                else if (comparison.Value == null)
                {
                    errors.Add(new FilterColumnError(FilterErrorType.NullValue, comparison.Key));
                }
                else if (!Fits(comparison.Value, column.DotNetType))
                {
                    errors.Add(new FilterColumnError(FilterErrorType.BadType, comparison.Key));
                }
            }
            return errors.Count == 0;
        }

        private static bool Fits(object value, string dotNetType)
        {
            var text = value as string;
            Type type = string.IsNullOrEmpty(dotNetType) ? null : Type.GetType(dotNetType);
            if (type == null || (text != null && QueryPromptUtility.MightHavePrompt(text)))
            {
                return true;
            }
            try
            {
                Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
