using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The StringTransform enum determines how text
    /// is modified in a StringTransformAction.
    /// </summary>
    [Serializable]
    public enum StringTransformType
    {
        /// <summary>Replace matched text with specified replacement text.</summary>
        [XmlEnum]
        Replace,

        /// <summary>Insert specified replacement text before a matched string.</summary>
        [XmlEnum]
        InsertBefore,

        /// <summary>Insert specified replacement text after a matched string.</summary>
        [XmlEnum]
        InsertAfter,

        /// <summary>Delete matched text, but does not affect edges of adjacent matched text.</summary>
        [XmlEnum]
        Delete,

        /// <summary>Delete all text that occurs before the matched pattern.</summary>
        [XmlEnum]
        DeleteEverythingBefore,

        /// <summary>Delete all text that occurs after the matched pattern.</summary>
        [XmlEnum]
        DeleteEverythingAfter,

        /// <summary>The replacement text is added to the beginning of a matched pattern, expanding the size of the match area to include the replacement text.</summary>
        [XmlEnum]
        Prepend,

        /// <summary>The replacement text is added to the end of the matched pattern, expanding the size of the match area to include the replacement text.</summary>
        [XmlEnum]
        Append
    }
}
