using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The DaysOfTheWeek enum indicates any combination of days of the week on which to print a file.
    /// </summary>
    /// <remarks>The values specified in this enum are combined with a bitwise OR operation.</remarks>
    [Serializable]
    [Flags]
    public enum DaysOfTheWeek
    {
        /// <summary>Print a file on Sunday.</summary>
        [XmlEnum]
        Sunday = 1,

        /// <summary>Print a file on Monday.</summary>
        [XmlEnum]
        Monday = 2,

        /// <summary>Print a file on Tuesday.</summary>
        [XmlEnum]
        Tuesday = 4,

        /// <summary>Print a file on Wednesday.</summary>
        [XmlEnum]
        Wednesday = 8,

        /// <summary>Print a file on Thursday.</summary>
        [XmlEnum]
        Thursday = 16,

        /// <summary>Print a file on Friday.</summary>
        [XmlEnum]
        Friday = 32,

        /// <summary>Print a file on Saturday.</summary>
        [XmlEnum]
        Saturday = 64,

        /// <summary>Print a file on any or all days of the week.</summary>
        [XmlEnum]
        All = 255
    }
}
