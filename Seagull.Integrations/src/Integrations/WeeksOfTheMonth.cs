using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The WeeksOfTheMonth enum specifies any combination of weeks within a month on which to print a file.
    /// </summary>
    [Serializable]
    [Flags]
    public enum WeeksOfTheMonth
    {
        /// <summary>Print a file during the first week of the month.</summary>
        [XmlEnum]
        First = 1,

        /// <summary>Print a file during the second week of the month.</summary>
        [XmlEnum]
        Second = 2,

        /// <summary>Print a file during the third week of the month.</summary>
        [XmlEnum]
        Third = 4,

        /// <summary>Print a file during the fourth week of the month.</summary>
        [XmlEnum]
        Fourth = 8,

        /// <summary>Print a file during the fifth week of the month.</summary>
        [XmlEnum]
        Fifth = 16,

        /// <summary>Print a file during the sixth week of the month.</summary>
        [XmlEnum]
        Sixth = 32,

        /// <summary>Print a file during all six weeks of the month.</summary>
        [XmlEnum]
        All = First | Second | Third | Fourth | Fifth | Sixth,

        /// <summary>Print a file during the last week of the month.</summary>
        [XmlEnum]
        Last = 64
    }
}
