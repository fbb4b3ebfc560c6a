using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Actions
{
    /// <summary>
    /// Media step settings; only the fields the chosen Action and Occurrence use are written.
    /// </summary>
    [Serializable]
    public class MediaHandling
    {
        public MediaHandling()
        {
            Action = MediaHandlingAction.DriverSettings;
            Occurrence = MediaHandlingOccurrence.AtEndOfPrintJob;
            DataItemType = MediaHandlingItemType.DatabaseField;
            DataItemName = string.Empty;
            IgnoreCase = false;
            // One label is the default count for the AfterNumberOfLabels occurrence.
            NumberLables = 1;
        }

        /// <summary>
        /// Indicates the action to take command the media before a format.
        /// </summary>
        [XmlAttribute, DefaultValue(MediaHandlingAction.DriverSettings)]
        public MediaHandlingAction Action { get; set; }

        /// <summary>
        /// We may need to provide context 
        /// </summary>
        [XmlAttribute, DefaultValue(MediaHandlingOccurrence.AtEndOfPrintJob)]
        public MediaHandlingOccurrence Occurrence { get; set; }

        /// <summary>
        /// Describes the specific item that we're talking about if it's a data item.
        /// </summary>
        [XmlAttribute, DefaultValue(MediaHandlingItemType.DatabaseField)]
        public MediaHandlingItemType DataItemType { get; set; }

        /// <summary>
        /// The specific value to listen for if it's a data item.
        /// </summary>
        [XmlAttribute, DefaultValue("")]
        public string DataItemName { get; set; }

        /// <summary>
        /// Indicates whether data item names are checked with case sensitivity.
        /// </summary>
        [XmlAttribute, DefaultValue(false)]
        public bool IgnoreCase { get; set; }

        /// <summary>
        /// Specifies the number of lables for the AfterNumberOfLables event.
        /// </summary>
        [XmlAttribute, DefaultValue(1)]
        public int NumberLables { get; set; }

        /// <summary>
        /// Occurrence is stored only when Action is not DriverSettings.
        /// </summary>
        public bool ShouldSerializeOccurrence()
        {
            return Action != MediaHandlingAction.DriverSettings;
        }

        /// <summary>
        /// The data item fields matter only for AfterDataChange.
        /// </summary>
        public bool ShouldSerializeDataItemType()
        {
            return Occurrence == MediaHandlingOccurrence.AfterDataChange;
        }

        public bool ShouldSerializeDataItemName()
        {
            return Occurrence == MediaHandlingOccurrence.AfterDataChange;
        }

        public bool ShouldSerializeIgnoreCase()
        {
            return Occurrence == MediaHandlingOccurrence.AfterDataChange;
        }

        /// <summary>
        /// The label count matters only for AfterNumberOfLabels.
        /// </summary>
        public bool ShouldSerializeNumberLables()
        {
            return Occurrence == MediaHandlingOccurrence.AfterNumberOfLabels;
        }
    }
}
