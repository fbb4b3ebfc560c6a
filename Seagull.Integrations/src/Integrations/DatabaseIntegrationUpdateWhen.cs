using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The DatabaseIntegrationUpdateWhen enum determines how the a database is updated with printer 
    /// implementation information.
    /// </summary>
    [Serializable]
    public enum DatabaseIntegrationUpdateWhen
    {
        /// <summary>Updates the database when Integration starts.</summary>
        [XmlEnum]
        IntegrationStart,

        /// <summary>Updates the database before starting to execute the actions for a trigger.</summary>
        ///
        /// <remarks>This update can occurs after all trigger processing on an input file is completed and all of the actions for
        /// the trigger are ready to be executed. If there is more than one file in a batch, then the update occurs before any
        /// trigger processing has started on the input files after the first.</remarks>
        [XmlEnum]
        BeforeRunActions,

        /// <summary>
        /// Updates the database before starting to run each action in the chain individually.
        /// </summary>
        [XmlEnum]
        BeforeRunEachAction,

        /// <summary>
        /// Updates the database after running each action individually.
        /// </summary>
        [XmlEnum]
        AfterRunEachAction,

        /// <summary>
        /// Updates the database after running actions for a trigger.
        /// </summary>
        [XmlEnum]
        AfterRunActions,

        /// <summary>
        /// Updates the database when Integration stops.
        /// </summary>
        [XmlEnum]
        IntegrationStop
    }
}
