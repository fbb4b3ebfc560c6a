using System;
using System.Xml.Serialization;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// The RecordSetType enum sets the types database record sets.
    /// </summary>
    [Serializable]
    public enum RecordSetType
    {
        /// <summary>Sets the database type to a flat file.</summary>
        [XmlEnum]
        [UserString("btTextFile")]
        TextFile,

        /// <summary>Sets the database type to an open database connectivity (ODBC) data source.</summary>
        [XmlEnum]
        [UserString("btODBC")]
        ODBC,

        /// <summary>Sets the database type to an SAP Integrated Document document.</summary>
        [XmlEnum]
        [UserString("btSAPIDoc")]
        SAPIDoc,

        /// <summary>Sets the database type to an Object Linking and Embedding,Database (OLEDB) data source.</summary>
        [XmlEnum]
        [UserString("btOLEDB")]
        OLEDB,

        /// <summary>Sets the database type to a variable.</summary>
        [XmlEnum]
        [UserString("btVariableName")]
        VariableName,
    }
}
