namespace BarTender.Services.Integrations
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Indicates the levels of messaging that can be broadcast.
    /// </summary>
    [Serializable]
    [XmlRoot("ActionMessageLevel")]
    public enum ActionMessageLevel
    {
        /// <summary>
        ///     Indicates a trace level broadcast message.
        /// </summary>
        [XmlEnum]
        Trace = 1,

        /// <summary>
        ///     Indicates an information level broadcast message.
        /// </summary>
        [XmlEnum]
        Info = 2,

        /// <summary>
        ///     Indicates a warning level broadcast message.
        /// </summary>
        [XmlEnum]
        Warning = 3,

        /// <summary>
        ///     Indicates an error level broadcast message.
        /// </summary>
        [XmlEnum]
        Error = 4
    }
}
