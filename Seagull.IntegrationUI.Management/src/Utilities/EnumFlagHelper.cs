using System;

namespace Seagull.IntegrationUI.Management.Utilities
{
    /// <summary>
    /// Combines flags of an enum.
    /// </summary>
    public static class EnumFlagHelper
    {
        /// <summary>
        /// The value with the flags of <paramref name="flags"/> set as well.
        /// </summary>
        public static Enum Include(Enum value, Enum flags)
        {
            return (Enum)Enum.ToObject(value.GetType(), Convert.ToInt64(value) | Convert.ToInt64(flags));
        }
    }
}
