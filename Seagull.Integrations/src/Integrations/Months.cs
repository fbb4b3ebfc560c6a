using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The Months enum specifies any combination of months during which to print a file.
    /// </summary>
    [Serializable]
    [Flags]
    public enum Months
    {
        /// <summary>Print a file during January.</summary>
        [XmlEnum]
        January = 1,

        /// <summary>Print a file during February.</summary>
        [XmlEnum]
        February = 0x2,

        /// <summary>Print a file during March.</summary>
        [XmlEnum]
        March = 0x4,

        /// <summary> Print a file during April.</summary>
        [XmlEnum]
        April = 0x8,

        /// <summary>Print a file during May.</summary>
        [XmlEnum]
        May = 0x10,

        /// <summary>Print a file during June.</summary>
        [XmlEnum]
        June = 0x20,

        /// <summary>Print a file during July.</summary>
        [XmlEnum]
        July = 0x40,

        /// <summary>Print a file during August.</summary>
        [XmlEnum]
        August = 0x80,

        /// <summary>Print a file during September.</summary>
        [XmlEnum]
        September = 0x100,

        /// <summary>Print a file during October.</summary>
        [XmlEnum]
        October = 0x200,

        /// <summary>Print a file during November.</summary>
        [XmlEnum]
        November = 0x400,

        /// <summary>Print a file during December.</summary>
        [XmlEnum]
        December = 0x800,

        /// <summary>Print a file during any month of the year.</summary>
        [XmlEnum]
        AllMonths = January | February | March | April | May | June | July | August |
                    September | October | November | December
    }
}
