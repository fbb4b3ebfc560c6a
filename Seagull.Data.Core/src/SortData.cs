/*
 * Pairs a FieldName with a SortDirection. CreateSortClause writes the name and appends DESC when
 * the direction is Descending.
 */
namespace Seagull.Data.Core
    {
    public class SortData
        {
        public SortData(FieldName fieldName, SortDirection sortDirection)
            {
            FieldName = fieldName;
            SortDirection = sortDirection;
            }

        public FieldName FieldName { get; set; }

        public SortDirection SortDirection { get; set; }
    }
}
