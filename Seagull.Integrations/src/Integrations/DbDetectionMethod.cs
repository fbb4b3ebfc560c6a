/*
 * Abstract base for rules that decide whether a database row matches, by testing the value of the
 * field named in FieldName.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
   [Serializable]
   public abstract class DbDetectionMethod
   {
      [DefaultValue("")]
      [XmlAttribute]
      public string FieldName { get; set; }

      public abstract Boolean IsMatchRow(String fieldValue);

      public virtual void UpdateDefaultLastValue()
      { }
   }
}
