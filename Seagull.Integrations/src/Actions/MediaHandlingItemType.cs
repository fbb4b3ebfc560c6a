using System;
using System.Xml.Serialization;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The MediaHandlingItemType enum sets values that determine how the item name property for a media handling action is interpreted.
    /// </summary>
    [Serializable]
    public enum MediaHandlingItemType
    {
        /// <summary>The item name is to be interpreted as the name of a database column or header.</summary>
        [XmlEnum]
        [UserString("btMHDatabaseField")]
        DatabaseField,

        /// <summary>The item name is to be interpreted as the name of a data source property in the current trigger parameter object whose value can be parsed for a numeric value.</summary>
        [XmlEnum]
        [UserString("btMHNamedSubString")]
        NamedDataSource,

        /// <summary>The item name is to be interpreted as the fully qualified name of a database record set property in the parent document's object table whose value can be parsed for a numeric value.</summary>
        [XmlEnum]
        [UserString("btMHNamedObject")]
        ObjectValue
    }
}
