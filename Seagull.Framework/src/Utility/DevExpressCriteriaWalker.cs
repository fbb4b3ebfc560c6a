/*
 * Walks a DevExpress criteria tree depth first, calling OnVisit before a node's children and
 * OnAfterVisit after them. While walking, it tracks the chain of ancestor operators, the enclosing
 * group operators with the index of the operand being visited in each, and the most recent
 * property operand together with its parent. Callbacks can read this context through the public
 * properties. Walk and VisitChildren call each other recursively, with one branch per operator
 * kind.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;

namespace Seagull.Framework.Utility
{
    public class DevExpressCriteriaWalker
    {
        /// <summary>
        /// Callback type. Returning true marks the node as matched; a true from OnVisit also stops
        /// the walk from entering that node's children.
        /// </summary>
        public delegate bool DelegateVisitCriteriaOperator(DevExpressCriteriaWalker criteriaWalker, CriteriaOperator criteriaOperator, object[] args);

        /// <summary>
        /// The property operand most recently reached under some parent; both fields are cleared
        /// when that parent's Walk finishes. For example, in A = 1 it is A while 1 is visited, and
        /// it is still A during the BinaryOperator's OnAfterVisit.
        /// </summary>
        private OperandProperty _currentProperty;
        private CriteriaOperator _propertyParent;
        /// <summary>
        /// Ancestors of the node being visited, root first. The node itself is not on the stack
        /// while its own OnVisit or OnAfterVisit runs.
        /// </summary>
        private List<CriteriaOperator> _operatorStack = new List<CriteriaOperator>();
        private List<GroupOperator> _groups = new List<GroupOperator>();
        /// <summary>
        /// Runs parallel to _groups: entry n is the index of the operand currently walked in group
        /// n.
        /// </summary>
        private List<int> _groupPositions = new List<int>();

        public DelegateVisitCriteriaOperator OnVisit { get; set; }

        public DelegateVisitCriteriaOperator OnAfterVisit { get; set; }

        public CriteriaOperator[] Stack
        {
            get { return _operatorStack.ToArray(); }
        }

        /// <summary>
        /// Null at the root. CurrentGroupPosition likewise returns 0 when there is no group, which
        /// is the same value as for a first operand.
        /// </summary>
        public CriteriaOperator ParentOperator
        {
            get { return _operatorStack.LastOrDefault(); }
        }

        public OperandProperty CurrentProperty
        {
            get { return _currentProperty; }
        }

        public GroupOperator CurrentGroup
        {
            get { return _groups.LastOrDefault(); }
        }

        public int CurrentGroupPosition
        {
            get { return _groupPositions.LastOrDefault(); }
        }

        /// <summary>
        /// Returns true if any callback in the subtree returned true. Siblings are still walked
        /// after a match, because results are combined rather than short-circuited. With neither
        /// callback set, it returns false without walking.
        /// </summary>
        public bool Walk(CriteriaOperator criteriaOperator, params object[] args)
        {
            if (OnVisit == null && OnAfterVisit == null)
            {
                return false;
            }

            var property = criteriaOperator as OperandProperty;
            // A property at the root has no parent, so it is not recorded.
            if (!ReferenceEquals(property, null) && _operatorStack.Count != 0)
            {
                _currentProperty = property;
                _propertyParent = _operatorStack[_operatorStack.Count - 1];
            }

            // A true from OnVisit skips both the children and this node's OnAfterVisit.
            if (OnVisit != null && OnVisit(this, criteriaOperator, args))
            {
                return true;
            }

            _operatorStack.Add(criteriaOperator);
            bool result = VisitChildren(criteriaOperator, args);
            _operatorStack.Remove(criteriaOperator);

            if (OnAfterVisit != null && OnAfterVisit(this, criteriaOperator, args))
            {
                result = true;
            }

            // Clearing here, at the parent, rather than at the property itself, keeps
            // CurrentProperty available to the parent's OnAfterVisit.
            if (ReferenceEquals(criteriaOperator, _propertyParent))
            {
                _currentProperty = null;
                _propertyParent = null;
            }
            return result;
        }

        /// <summary>
        /// Dispatches on operator kind. Property and value operands, and any kind not listed, have
        /// no children to walk and return false.
        /// </summary>
        private bool VisitChildren(CriteriaOperator criteriaOperator, params object[] args)
        {
            if (criteriaOperator is OperandProperty || criteriaOperator is OperandValue)
            {
                return false;
            }

            var unary = criteriaOperator as UnaryOperator;
            if (!ReferenceEquals(unary, null))
            {
                return Walk(unary.Operand, args);
            }

            bool result = false;

            var binary = criteriaOperator as BinaryOperator;
            if (!ReferenceEquals(binary, null))
            {
                if (Walk(binary.LeftOperand, args)) result = true;
                if (Walk(binary.RightOperand, args)) result = true;
                return result;
            }

            var function = criteriaOperator as FunctionOperator;
            if (!ReferenceEquals(function, null))
            {
                for (int i = 0; i < function.Operands.Count; i++)
                {
                    if (Walk(function.Operands[i], args)) result = true;
                }
                return result;
            }

            var group = criteriaOperator as GroupOperator;
            if (!ReferenceEquals(group, null))
            {
                _groups.Add(group);
                // The position is set before each operand and both entries are removed afterwards,
                // so nested groups each report their own index.
                _groupPositions.Add(0);
                int level = _groups.Count - 1;
                for (int i = 0; i < group.Operands.Count; i++)
                {
                    _groupPositions[level] = i;
                    if (Walk(group.Operands[i], args)) result = true;
                }
                _groups.RemoveAt(level);
                _groupPositions.RemoveAt(level);
                return result;
            }

            var between = criteriaOperator as BetweenOperator;
            if (!ReferenceEquals(between, null))
            {
                if (Walk(between.TestExpression, args)) result = true;
                if (Walk(between.BeginExpression, args)) result = true;
                if (Walk(between.EndExpression, args)) result = true;
                return result;
            }

            var inOperator = criteriaOperator as InOperator;
            if (!ReferenceEquals(inOperator, null))
            {
                if (Walk(inOperator.LeftOperand, args)) result = true;
                for (int i = 0; i < inOperator.Operands.Count; i++)
                {
                    if (Walk(inOperator.Operands[i], args)) result = true;
                }
                return result;
            }

            var join = criteriaOperator as JoinOperand;
            if (!ReferenceEquals(join, null))
            {
                if (Walk(join.AggregatedExpression, args)) result = true;
                if (Walk(join.Condition, args)) result = true;
                return result;
            }

            var aggregate = criteriaOperator as AggregateOperand;
            if (!ReferenceEquals(aggregate, null))
            {
                if (Walk(aggregate.AggregatedExpression, args)) result = true;
                if (Walk(aggregate.CollectionProperty, args)) result = true;
                if (Walk(aggregate.Condition, args)) result = true;
                return result;
            }

            return false;
        }
    }
}
