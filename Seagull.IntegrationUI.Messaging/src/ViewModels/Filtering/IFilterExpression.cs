using System.Text;

namespace Seagull.IntegrationUI.Messaging.ViewModels.Filtering
{
    /// <summary>
    /// A part of a grid filter string: one comparison or a group of them.
    /// </summary>
    public interface IFilterExpression
    {
        string Left { get; set; }

        string Right { get; set; }

        FilterCondition Condition { get; set; }

        bool IsValid();

        void Build(StringBuilder filter);
    }

    public enum FilterCondition
    {
        Equal,
        NotEqual,
        Contains
    }

    public enum FilterConjuction
    {
        And,
        Or
    }
}
