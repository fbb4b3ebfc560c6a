using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The SaveWhenPrintOption enum sets the option values for when to save database values that are updated during printing.
    /// </summary>
    [Serializable]
    public enum SaveWhenPrintOption
    {
        /// <summary>After every print job.</summary>
        [XmlEnum]
        Always,

        /// <summary>If print message objects are serialized with sequential numbering.</summary>
        [XmlEnum]
        IfSerialized,

        /// <summary>Only if the value of a message part has changed or part of a database with a number, date or time source was printed.</summary>
        [XmlEnum]
        IfModified
    }
}
