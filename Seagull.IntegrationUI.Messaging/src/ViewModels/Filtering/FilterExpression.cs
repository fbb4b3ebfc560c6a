/*
 * Turns a left operand, a condition and a right operand into filter text appended to a caller's
 * StringBuilder, and ToString runs the same Build on a fresh builder. An expression that fails
 * IsValid appends nothing.
 */
namespace Seagull.IntegrationUI.Messaging.ViewModels.Filtering
{
    using System.Text;

    /// <summary>
    /// Basic filter expression to be applied to a filter group.
    /// </summary>
    public class FilterExpression : IFilterExpression
    {
        public string Left { get; set; }

        public string Right { get; set; }

        public FilterCondition Condition { get; set; }

        /// <summary>
        /// Both operands must hold non-whitespace text; the condition itself is not checked here.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(this.Left))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.Right))
            {
                return false;
            }

            return true;
        }

        public void Build(StringBuilder filter)
        {
            if (!this.IsValid())
            {
                return;
            }

            // Contains is written as a function call with no outer parentheses, e.g. Left Name and
            // Right 'abc' give Contains(Name, 'abc').
            if (this.Condition == FilterCondition.Contains)
            {
                filter.Append("Contains(");
                filter.Append(this.Left);
                filter.Append(", ");
                filter.Append(this.Right);
                filter.Append(")");
                return;
            }

            // Other conditions are written as a parenthesised infix form, e.g. Equal with Severity
            // and 'Error' gives (Severity = 'Error').
            filter.Append("(");
            filter.Append(this.Left);
            filter.Append(" ");
            filter.Append(this.GetConditionString(this.Condition));
            filter.Append(" ");
            filter.Append(this.Right);
            filter.Append(")");
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            this.Build(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Equal maps to = and NotEqual maps to &lt;&gt;; any other condition, Contains included,
        /// maps to an empty string.
        /// </summary>
        private string GetConditionString(FilterCondition condition)
        {
            switch (condition)
            {
                case FilterCondition.Equal:
                    return "=";

                case FilterCondition.NotEqual:
                    return "<>";

                default:
                    return string.Empty;
            }
        }
    }
}
