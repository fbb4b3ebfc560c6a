  /*
   * Translates an integer provider type code into a .NET type, or that type's full name, through
   * one fixed lookup table. Codes that are not in the table, such as 6 or 8, give null instead of
   * throwing.
   */
  using System;
using System.Collections.Generic;

namespace TorraTia.DataAccess
{
    internal static class IBMTypeConverter
    {
        /// <summary>
        /// Several codes map to the same .NET type, so a type cannot be turned back into a single
        /// code. The table is only read in the code shown.
        /// </summary>
        private static Dictionary<int, Type> _providerTypeMappings = new Dictionary<int, Type>()
        {
            { 1,  typeof(Int16) },
            { 2,  typeof(int) },
            { 3,  typeof(long) },
            { 4,  typeof(float) },
            { 5,  typeof(double) },
            { 7,  typeof(Decimal) },
            { 9,  typeof(DateTime) },
            { 10, typeof(TimeSpan) },
            { 11, typeof(DateTime) },
            { 12, typeof(string) },
            { 13, typeof(string) },
            { 14, typeof(string) },
            { 15, typeof(byte[]) },
            { 16, typeof(byte[]) },
            { 17, typeof(byte[]) },
            { 18, typeof(string) },
            { 19, typeof(string) },
            { 20, typeof(string) },
            { 21, typeof(string) },
            { 22, typeof(byte[]) },
            { 23, typeof(string) },
            { 26, typeof(string) },
            { 28, typeof(decimal) },
        };

        public static string DotNetTypeName(int providerType)
        {
            // Checking the key first makes an unknown code return null instead of raising
            // KeyNotFoundException from the indexer.
            if (!_providerTypeMappings.ContainsKey(providerType))
                return null;
            // For example, code 2 yields "System.Int32" and code 15 yields "System.Byte[]".
            return _providerTypeMappings[providerType].FullName;
        }

        public static Type DotNetType(int providerType)
        {
            if (!_providerTypeMappings.ContainsKey(providerType))
                return null;
            return _providerTypeMappings[providerType];
        }
    }
}
