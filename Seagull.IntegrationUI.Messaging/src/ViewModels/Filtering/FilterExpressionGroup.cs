/*
 * Combines child filter expressions into one filter text, joining the valid ones with a single
 * conjunction. Add and Clear manage the child list, while Build and ToString walk it. Each child
 * is asked IsValid and then Build, so nested groups write into the same StringBuilder. A group
 * with no valid child writes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Seagull.Framework.Exceptions;

namespace Seagull.IntegrationUI.Messaging.ViewModels.Filtering
{
    /// <summary>
    /// FilterExpressionGroup
    /// </summary>
    public class FilterExpressionGroup : IFilterExpression
    {
        #region Fields

        private List<IFilterExpression> _expressionList = new List<IFilterExpression>();

        #endregion

        #region IFilterExpression Implementation

        /// <summary>
        /// Left
        /// </summary>
        string IFilterExpression.Left
        {
            get;
            set;
        }

        /// <summary>
        /// Right
        /// </summary>
        string IFilterExpression.Right
        {
            get;
            set;
        }

        /// <summary>
        /// Condition
        /// </summary>
        FilterCondition IFilterExpression.Condition
        {
            get;
            set;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets Conjuction
        /// </summary>
        public FilterConjuction Conjuction
        {
            get;
            set;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Adds an IFilterExpresion type to the collection
        /// </summary>
        /// <param name="expression"></param>
        public void Add(IFilterExpression expression)
        {
            _expressionList.Add(expression);
        }

        /// <summary>
        /// Clears the list
        /// </summary>
        public void Clear()
        {
            _expressionList.Clear();
        }

        public override string ToString()
        {
            var filter = new StringBuilder();
            Build(filter);
            return filter.ToString();
        }

        /// <summary>
        /// Builds
        /// </summary>
        /// <param name="filter"></param>
        public void Build(StringBuilder filter)
        {
            // An empty group, or one whose children are all invalid, appends nothing, so a parent
            // group can skip it without leaving stray text.
            if (!IsValid())
                return;

            var validFilterExpressions = _expressionList.Where(expression => expression.IsValid());
            var expressionsCount = validFilterExpressions.Count();
            // Parentheses only appear for two or more valid children: valid A, B and C with And
            // give "(A And B And C)", while a single valid A gives just "A".
            if (expressionsCount >= 2)
                filter.Append("(");

            int i = 0;
            foreach (var expression in validFilterExpressions)
            {
                expression.Build(filter);
                // The counter stops the conjunction after the last valid expression, so no
                // trailing "And" or "Or" is written. Count() re-runs the filter query on each
                // pass.
                if (i++ != validFilterExpressions.Count() - 1)
                {
                    filter.Append(" ");
                    filter.Append(GetConjunctionString(Conjuction));
                    filter.Append(" ");
                }
            }

            if (expressionsCount >= 2)
                filter.Append(")");
        }

        /// <summary>
        /// IsValid
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Build relies on this check to decide whether to write anything at all.
            if (_expressionList.Count == 0)
                return false;

            var validFilterExpressions = _expressionList.Where(expression => expression.IsValid());
            if (validFilterExpressions.Count() == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Gets conjuctions
        /// </summary>
        /// <param name="conjuction"></param>
        /// <returns></returns>
        private string GetConjunctionString(FilterConjuction conjuction)
        {
            switch (conjuction)
            {
                case FilterConjuction.And:
                    return "And";
                case FilterConjuction.Or:
                    return "Or";
                // Other conjunction values give empty text, leaving only the two surrounding
                // spaces between expressions.
                default:
                    return string.Empty;
            }
        }
        #endregion
    }
}
