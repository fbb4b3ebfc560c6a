/*
 * Specializes the generic size-info base for a database size category, with its used and reserved
 * amounts typed as strings, and only forwards its constructor arguments.
 */
using Seagull.Administration.Module.SystemDb.Properties;
using Seagull.Administration.Module.SystemDb.ViewModels.Base;

namespace Seagull.Administration.Module.SystemDb.ViewModels
{
    public class SystemDbSizeCategory : SystemDbSizeInfoBase<SystemDbSizeCategories, string, string>
    {
        public SystemDbSizeCategory(SystemDbSizeCategories category, string used, string reserved) : base(category, used, reserved)
        {
        }
    }
}
