/*
 * XML-serializable settings that say when and how media handling happens during printing. The
 * ShouldSerialize methods follow the XmlSerializer pattern, so each property is written only when
 * the chosen Action or Occurrence makes it relevant. DefaultValue attributes additionally suppress
 * values equal to the default.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Seagull.Integrations.Actions
{
   [Serializable]
   public class MediaHandling
   {
      /// <summary>
      /// These values match the DefaultValue attributes, which XmlSerializer does not apply on
      /// read, so omitted attributes come back as these constructor values.
      /// </summary>
      public MediaHandling()
      {
         Action = MediaHandlingAction.DriverSettings;
         Occurrence = MediaHandlingOccurrence.AtEndOfPrintJob;
         DataItemType = MediaHandlingItemType.DatabaseField;
         DataItemName = string.Empty;
         IgnoreCase = false;
         NumberLables = 1;
      }

      [XmlAttribute]
      [DefaultValue(MediaHandlingAction.DriverSettings)]
      public MediaHandlingAction Action { get; set; }

      [DefaultValue(MediaHandlingOccurrence.AtEndOfPrintJob)]
      [XmlAttribute]
      public MediaHandlingOccurrence Occurrence { get; set; }

      [XmlAttribute]
      [DefaultValue(MediaHandlingItemType.DatabaseField)]
      public MediaHandlingItemType DataItemType { get; set; }

      [XmlAttribute]
      [DefaultValue("")]
      public string DataItemName { get; set; }

      [XmlAttribute]
      [DefaultValue(false)]
      public bool IgnoreCase { get; set; }

      [XmlAttribute]
      [DefaultValue(1)]
      public int NumberLables { get; set; }

      /// <summary>
      /// Occurrence is written only when Action is something other than DriverSettings.
      /// </summary>
      public bool ShouldSerializeOccurrence()
      {
         return Action != MediaHandlingAction.DriverSettings;
      }

      /// <summary>
      /// The data item fields matter only when handling is triggered by a change in data, so they
      /// are written only for AfterDataChange.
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
      /// Written only when handling fires after a label count.
      /// </summary>
      public bool ShouldSerializeNumberLables()
      {
         return Occurrence == MediaHandlingOccurrence.AfterNumberOfLabels;
      }
   }
}
