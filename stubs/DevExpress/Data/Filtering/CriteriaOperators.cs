// Stand-in for DevExpress.Data.Filtering (DevExpress Data library, not served): the filter-criteria
// tree classes, holding only the operands their callers read.
using System.Collections.Generic;

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
    }

    public class CriteriaOperatorCollection : List<CriteriaOperator>
    {
        public CriteriaOperatorCollection()
        {
        }

        public CriteriaOperatorCollection(IEnumerable<CriteriaOperator> operands) : base(operands)
        {
        }
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue(object value)
        {
            Value = value;
        }

        public object Value { get; set; }
    }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator(CriteriaOperator operand)
        {
            Operand = operand;
        }

        public CriteriaOperator Operand { get; set; }
    }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
        }

        public CriteriaOperator LeftOperand { get; set; }

        public CriteriaOperator RightOperand { get; set; }
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator(params CriteriaOperator[] operands)
        {
            Operands = new CriteriaOperatorCollection(operands);
        }

        public CriteriaOperatorCollection Operands { get; private set; }
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator(params CriteriaOperator[] operands)
        {
            Operands = new CriteriaOperatorCollection(operands);
        }

        public CriteriaOperatorCollection Operands { get; private set; }
    }

    public class BetweenOperator : CriteriaOperator
    {
        public BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression)
        {
            TestExpression = testExpression;
            BeginExpression = beginExpression;
            EndExpression = endExpression;
        }

        public CriteriaOperator TestExpression { get; set; }

        public CriteriaOperator BeginExpression { get; set; }

        public CriteriaOperator EndExpression { get; set; }
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator(CriteriaOperator leftOperand, params CriteriaOperator[] operands)
        {
            LeftOperand = leftOperand;
            Operands = new CriteriaOperatorCollection(operands);
        }

        public CriteriaOperator LeftOperand { get; set; }

        public CriteriaOperatorCollection Operands { get; private set; }
    }

    public class JoinOperand : CriteriaOperator
    {
        public JoinOperand(CriteriaOperator condition, CriteriaOperator aggregatedExpression)
        {
            Condition = condition;
            AggregatedExpression = aggregatedExpression;
        }

        public CriteriaOperator Condition { get; set; }

        public CriteriaOperator AggregatedExpression { get; set; }
    }

    public class AggregateOperand : CriteriaOperator
    {
        public AggregateOperand(OperandProperty collectionProperty, CriteriaOperator aggregatedExpression, CriteriaOperator condition)
        {
            CollectionProperty = collectionProperty;
            AggregatedExpression = aggregatedExpression;
            Condition = condition;
        }

        public OperandProperty CollectionProperty { get; set; }

        public CriteriaOperator Condition { get; set; }

        public CriteriaOperator AggregatedExpression { get; set; }
    }
}
