using System;
using System.Xml.Serialization;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The MediaHandling enum sets values that indicates the options for handling media during printing.
    /// </summary>
    [Serializable]
    public enum MediaHandlingAction
    {
        /// <summary>Specifies media driver settings.</summary>
        [XmlEnum]
        [UserString("btMHDriverSettings")]
        DriverSettings,

        /// <summary>Specifies force hardware to print a page break.</summary>
        [XmlEnum]
        [UserString("btMHPageBreak")]
        PageBreak,

        /// <summary>Specifies a pause after printing.</summary>
        [XmlEnum]
        [UserString("btMHPause")]
        Pause,

        /// <summary>Specifies a pause to wait for the label taken sensor.</summary>
        [XmlEnum]
        [UserString("btMHWaitForLabelTakenSensor")]
        WaitForLabelTakenSensor,

        /// <summary>Specifies cutting the media.</summary>
        [XmlEnum]
        [UserString("btMHCut")]
        Cut,

        /// <summary>Specifies cutting and then pausing.</summary>
        [XmlEnum]
        [UserString("btMHCutAndPause")]
        CutAndPause,

        /// <summary>Specifies partial cut of the media.</summary>
        [XmlEnum]
        [UserString("btMHPartialCut")]
        PartialCut,

        /// <summary>Specifies partially cutting and then pausing.</summary>
        [XmlEnum]
        [UserString("btMHPartialCutAndPause")]
        PartialCutAndPause,
    }
}
