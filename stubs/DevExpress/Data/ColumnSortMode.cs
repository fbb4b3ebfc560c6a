// Stand-in for DevExpress.Data (DevExpress Data library, not served): how a grid column sorts.
namespace DevExpress.Data
{
    public enum ColumnSortMode
    {
        Default,
        Custom
    }
}
