using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The PrintActionResult enum sets values that represent the enumeration of possible print results.
    /// </summary>
    [Serializable]
    public enum PrintActionResult
    {
        /// <summary>The <b>Print</b> task was created, and the following information is included: Name, FormatDocument, Messages, and Modified Messages.</summary>
        [XmlEnum]
        Created,

        /// <summary>The <b>Print</b> task was successfully submitted for printing.</summary>
        [XmlEnum]
        Submitted,

        /// <summary>The print job is in progress.</summary>
        [XmlEnum]
        Printing,

        /// <summary>The print job was completed successfully.</summary>
        [XmlEnum]
        Success,

        /// <summary>There was a failure to print a file or print job was deleted or failed to go into a printing status.</summary>
        [XmlEnum]
        Failure,

        /// <summary>The print job did not complete within the timeout specified.</summary>
        [XmlEnum]
        Timeout,

        /// <summary>The print job was cancelled.</summary>
        [XmlEnum]
        Canceled,
    }
}
