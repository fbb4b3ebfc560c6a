using System;
using System.Xml.Serialization;
using Seagull.BarTender.Print;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The SourceType enum defines the source type property values for a base database.
    /// </summary>
    [Serializable]
    public enum SourceType
    {
        /// <summary>Specifies that the data source is embedded as part of the BarTender Integration Script (*.btt) file and is referenced by the <see cref="IBaseDatabase.Source"/> property. The ConfigurationSource, Security Tokens, and Configuration objects are not referenced if this option is chosen.</summary>
        [XmlEnum]
        Embedded,

        /// <summary>Specifies that the data source is determined by the <see cref="IBaseDatabase.ConfigurationSource"/> object and <see cref="IBaseDatabase.Configuration"/> object. The <see cref="IBaseDatabase.Source"/> property, <see cref="IBaseDatabase.SecurityToken"/> object, and <see cref="IBaseDatabase.SecurityTokens"/> variable are not referenced if this option is chosen.</summary>
        [XmlEnum]
        Linked
    }
}
