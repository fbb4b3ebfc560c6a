using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The ScheduleMethod enum sets the print scheduling methods.
    /// </summary>
    [Serializable]
    public enum ScheduleMethod
    {
        /// <summary>Prints a file immediately.</summary>
        [XmlEnum]
        Immediately,

        /// <summary>Prints a file daily.</summary>
        [XmlEnum]
        Daily,

        /// <summary>Prints a file monthly.</summary>
        [XmlEnum]
        Monthly,

        /// <summary>Prints a file monthly based on day of the week.</summary>
        [XmlEnum]
        MonthlyDayOfWeek,

        /// <summary>Prints a file one time.</summary>
        [XmlEnum]
        OneTime,

        /// <summary>Prints a file weekly</summary>
        [XmlEnum]
        Weekly
    }
}
