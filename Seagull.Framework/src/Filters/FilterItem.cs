namespace Seagull.Framework.Filters
{
    /// <summary>
    /// One filter condition: the named field compared with a value.
    /// </summary>
    public class FilterItem
    {
        public enum FilterCondition
        {
            Equals
        }

        public string Field { get; set; }

        public FilterCondition Condition { get; set; }

        public string Value { get; set; }
    }
}
