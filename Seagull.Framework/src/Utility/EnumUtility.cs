using System;
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Framework.Utility
{
    public static class EnumUtility
    {
        /// <summary>Provides a generic means of getting enum values from the given enum type</summary>
        /// <typeparam name="T">The enum type from which the values are to be retrieved</typeparam>
        public static IEnumerable<T> GetEnumValues<T>()
        {
            // Any T that isn't an enum throws ArgumentException at run time, because the signature
            // places no constraint on T.
            if (typeof(T).BaseType != typeof(Enum))
            {
                throw new ArgumentException("T must be of type System.Enum");
            }

            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
