// Stand-in for DevExpress.Data.Filtering (DevExpress Data library, not served): the filter-criteria
// tree classes, holding the operands and operator kinds their callers read (text form in CriteriaLanguage.cs).
using System.Collections.Generic;

namespace DevExpress.Data.Filtering
{
    public abstract partial class CriteriaOperator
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

        public UnaryOperator(UnaryOperatorType operatorType, CriteriaOperator operand) : this(operand)
        {
            OperatorType = operatorType;
        }

        public UnaryOperatorType OperatorType { get; set; }

        public CriteriaOperator Operand { get; set; }
    }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
        }

        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type) : this(leftOperand, rightOperand)
        {
            OperatorType = type;
        }

        public BinaryOperatorType OperatorType { get; set; }

        public CriteriaOperator LeftOperand { get; set; }

        public CriteriaOperator RightOperand { get; set; }
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator(params CriteriaOperator[] operands)
        {
            Operands = new CriteriaOperatorCollection(operands);
        }

        public FunctionOperator(FunctionOperatorType operatorType, params CriteriaOperator[] operands) : this(operands)
        {
            OperatorType = operatorType;
        }

        public FunctionOperatorType OperatorType { get; set; }

        public CriteriaOperatorCollection Operands { get; private set; }
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator(params CriteriaOperator[] operands)
        {
            Operands = new CriteriaOperatorCollection(operands);
        }

        public GroupOperator(GroupOperatorType operatorType, params CriteriaOperator[] operands) : this(operands)
        {
            OperatorType = operatorType;
        }

        public GroupOperatorType OperatorType { get; set; }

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
        public CriteriaOperator Condition { get; set; }

        public CriteriaOperator AggregatedExpression { get; set; }
    }

    public class AggregateOperand : CriteriaOperator
    {
        public OperandProperty CollectionProperty { get; set; }

        public CriteriaOperator Condition { get; set; }

        public CriteriaOperator AggregatedExpression { get; set; }
    }
}
