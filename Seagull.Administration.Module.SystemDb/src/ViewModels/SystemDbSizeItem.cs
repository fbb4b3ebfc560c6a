namespace Seagull.Administration.Module.SystemDb.ViewModels
{
    /// <summary>
    /// A single size item within a system database size category.
    /// </summary>
    public class SystemDbSizeItem : SystemDbSizeInfoBase<SystemDbSizeItems, long?, long?>
    {
        /// <summary>
        /// Creates a size item.
        /// </summary>
        /// <param name="category">Size item kind.</param>
        /// <param name="used">Used space.</param>
        /// <param name="reserved">Reserved space.</param>
        public SystemDbSizeItem(SystemDbSizeItems category, long? used, long? reserved)
            : base(category, used, reserved)
        {
        }
    }
}
