using System;
using System.Xml.Serialization;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The MediaHandlingOccurrence enum sets values that indicates when media handling occurs.
    /// </summary>
    [Serializable]
    public enum MediaHandlingOccurrence
    {
        /// <summary>At the end of the print job.</summary>
        [XmlEnum]
        [UserString("btMHAtEndOfPrintJob")]
        AtEndOfPrintJob,

        /// <summary>After every page.</summary>
        [XmlEnum]
        [UserString("btMHAfterEveryPage")]
        AfterEveryPage,

        /// <summary>After every record.</summary>
        [XmlEnum]
        [UserString("btMHAfterEveryRecord")]
        AfterEveryRecord,

        /// <summary>After identical copies.</summary>
        [XmlEnum]
        [UserString("btMHAfterIdenticalCopies")]
        AfterAllIdenticalCopies,

        /// <summary>After data, except for copy number, changes.</summary>
        [XmlEnum]
        [UserString("btMHAfterDataChange")]
        AfterDataChange,

        /// <summary>After printing the number of labels</summary>
        [XmlEnum]
        [UserString("btMHAfterNumberOfLabels")]
        AfterNumberOfLabels,
    }
}
