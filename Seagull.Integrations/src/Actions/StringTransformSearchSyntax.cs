using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The StringTransform enum sets the 
    /// string transform search syntax.
    /// </summary>
    [Serializable]
    public enum StringTransformSearchSyntax
    {
        /// <summary>A literal string.</summary>
        [XmlEnum]
        Literal,

        /// <summary>Uses * or %  to match zero or more characters and use the _ character to match a single character.</summary>
        [XmlEnum]
        Wildcards,

        /// <summary>Uses a regular expression.</summary>
        [XmlEnum]
        RegularExpression
    }
}
