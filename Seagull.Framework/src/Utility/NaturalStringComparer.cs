#region Usings

// system

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

#endregion

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Compare two strings naturally.
    /// </summary>
    /// <remarks>This comparer will call inner StringComparer if Equals(x, y) returns false, otherwise return 0 immediately.
    /// <para/> There is a huge risk if you inherit from StringComparer but do not check whether x and y are equal and just return 0 if Equals(x, y) returns true.
    /// <para/> Such implementation will lead to memory leaking so STRONGLY DISCOURAGED to inherit from this type!
    /// </remarks>
    public class NaturalStringComparer : StringComparer, IDisposable
    {
        /// <summary>
        /// Backing fields for the shared instances below, each created on first access. Each
        /// instance keeps its own parse cache for as long as the process runs.
        /// </summary>
        static NaturalStringComparer _currentCulture;
        static NaturalStringComparer _currentCultureIgnoreCase;
        static NaturalStringComparer _invariantCulture;
        static NaturalStringComparer _invariantCultureIgnoreCase;
        static NaturalStringComparer _ordinal;
        static NaturalStringComparer _ordinalIgnoreCase;

        /// <summary>
        /// Maps each compared string to its split parts. Entries are added the first time a string
        /// is seen and are removed only by Dispose.
        /// </summary>
        Dictionary<string, string[]> table;
        StringComparer baseStringComparer;

        /// <summary>
        /// Initializes a new instance of <see cref="NaturalStringComparer"/> class.
        /// </summary>
        public NaturalStringComparer()
        {
            table = new Dictionary<string, string[]>();
            // The parameterless constructor compares case-insensitively in the current culture.
            baseStringComparer = StringComparer.CurrentCultureIgnoreCase;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="NaturalStringComparer"/> class.
        /// </summary>
        /// <param name="stringComparer">The inner string comparer used if two strings can not be compared naturally, 
        /// will also use the inner comparer to check whether two objects are equal.</param>
        public NaturalStringComparer(StringComparer stringComparer)
        {
            table = new Dictionary<string, string[]>();
            baseStringComparer = stringComparer;
        }

        public void Dispose()
        {
            // After Dispose the table is null, so Compare must not be called on this instance
            // again.
            table.Clear();
            table = null;
        }

        public override bool Equals(string x, string y)
        {
            return baseStringComparer.Equals(x, y);
		}

        /// <summary>
        /// Compares two string naturally.
        /// </summary>
        /// <returns>An signed number indicating the relative values of <paramref name="x"/> and <paramref name="y"/>.
        /// <para/>Less than zero: <paramref name="x"/> is less than <paramref name="y"/>
        /// <para/>Zero: <paramref name="x"/> and <paramref name="y"/> are equals.
        /// <para/>Greater than zero: <paramref name="x"/> is greater than <paramref name="y"/>
        /// </returns>
        public override int Compare(string x, string y)
        {
            // Strings the inner comparer calls equal return 0 before any splitting or caching.
            if (baseStringComparer.Equals(x, y))
            {
                return 0;
            }

            string[] a;
            string[] b;
            lock (table)
            {
                if (!table.TryGetValue(x, out a))
                {
                    // Spaces are removed first, then the capture group keeps digit runs as separate
                    // parts. Example: "file 10b" gives ["file","10","b"] and "file2" gives
                    // ["file","2",""].
                    a = Regex.Split( x.Replace( " ", "" ), "([0-9]+)" );
                    table.Add(x, a);
                }

                if (!table.TryGetValue(y, out b))
                {
                    b = Regex.Split( y.Replace( " ", "" ), "([0-9]+)" );
                    table.Add(y, b);
                }
            }

            // The first part that differs decides the order. For "file2" and "file10" that part is
            // "2" against "10", and 2 < 10 gives a negative result.
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                if (baseStringComparer.Compare(a[i], b[i]) != 0)
                {
                    return PartCompare(a[i], b[i]);
                }
            }

            // When all shared parts match, the string with more parts sorts after.
            if (b.Length > a.Length)
            {
                return -1;
            }

            if (a.Length > b.Length)
            {
                return 1;
            }
            return 0;
        }

        public override int GetHashCode(string obj)
        {
            return baseStringComparer.GetHashCode(obj);
        }

        private int PartCompare(string left, string right)
        {
            int x;
            // Parts compare by numeric value only when both parse as int. A text part, or a digit
            // run beyond the int range, falls back to the inner comparer.
            if (!int.TryParse(left, out x))
            {
                return baseStringComparer.Compare(left, right);
            }

            int y;
            if (!int.TryParse(right, out y))
            {
                return baseStringComparer.Compare(left, right);
            }
            return x.CompareTo(y);
        }

        #region Shared Instances

        public static NaturalStringComparer CurrentCulture {
            get
            {
                if (_currentCulture == null)
                {
                    _currentCulture = new NaturalStringComparer(StringComparer.CurrentCulture);
                }

                return _currentCulture;
            }
        }


        public static NaturalStringComparer CurrentCultureIgnoreCase {
            get
            {
                if (_currentCultureIgnoreCase == null)
                {
                    _currentCultureIgnoreCase = new NaturalStringComparer(StringComparer.CurrentCultureIgnoreCase);
                }

                return _currentCultureIgnoreCase;

            }
        }

        public static NaturalStringComparer InvariantCulture {
            get
            {
                if (_invariantCulture == null)
                {
                    _invariantCulture = new NaturalStringComparer(StringComparer.InvariantCulture);
                }
                return _invariantCulture;
            }
        }

        public static NaturalStringComparer InvariantCultureIgnoreCase {
            get
            {
                if (_invariantCultureIgnoreCase == null)
                {
                    _invariantCultureIgnoreCase = new NaturalStringComparer(StringComparer.InvariantCultureIgnoreCase);
                }

                return _invariantCultureIgnoreCase;
            }
        }


        public static NaturalStringComparer Ordinal {
            get
            {
                if (_ordinal == null)
                {
                    _ordinal = new NaturalStringComparer(StringComparer.Ordinal);
                }

                return _ordinal;
            }
        }

        public static NaturalStringComparer OrdinalIgnoreCase {
            get
            {
                if (_ordinalIgnoreCase == null)
                {
                    _ordinalIgnoreCase = new NaturalStringComparer(StringComparer.OrdinalIgnoreCase);
                }

                return _ordinalIgnoreCase;
            }
        }

        #endregion
    }
}
