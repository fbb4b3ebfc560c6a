using System.Data;

namespace Seagull.Framework.Extensions
{
    public static class DataTableExtensionMethods
    {
        /// <summary>A null table or one without rows counts as empty.</summary>
        public static bool IsNullOrEmpty(this DataTable dataTable)
        {
            return dataTable == null || dataTable.Rows.Count == 0;
        }
    }
}
