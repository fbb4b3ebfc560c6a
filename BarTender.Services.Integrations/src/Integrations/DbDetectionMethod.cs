/*
 * Describes how a database integration detects rows to process. A base class carries the watched
 * field name, and four subclasses cover all records (optionally copied to a table), a change of
 * field value (optionally updated to a new value afterwards), a timestamp field and an increasing
 * integer field. Every setting is serialized as an XML attribute.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BarTender.Services.Integrations.Integrations
{
    [Serializable]
    public class DbDetectionMethod : Object
    {
        [XmlAttribute]
        [DefaultValue("")]
        public string FieldName { get; set; }
    }

    [Serializable]
    public class AllRecordsDbDetectionMethod : DbDetectionMethod
    {
        [XmlAttribute]
        [DefaultValue(false)]
        public bool CopyToTable { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string Table { get; set; }
    }

    [Serializable]
    public class FieldValueChangeDbDetectionMethod : DbDetectionMethod
    {
        [XmlAttribute]
        [DefaultValue("")]
        public string Value { get; set; }

        [XmlAttribute]
        [DefaultValue("")]
        public string NewValue { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool UpdateFieldAfterProcessing { get; set; }

        /// <summary>
        /// XmlSerializer calls this method by naming convention, so NewValue is written only when
        /// UpdateFieldAfterProcessing is true.
        /// </summary>
        public bool ShouldSerializeNewValue()
        {
            return this.UpdateFieldAfterProcessing == true;
        }
    }

    [Serializable]
    public class FieldTimestampDbDetectionMethod : DbDetectionMethod
    {
        #region Constructors (1)

        public FieldTimestampDbDetectionMethod()
            : base()
        {
            this.DefaultLastValue = DateTime.MinValue;
        }

        #endregion Constructors

        #region Properties (1)

        [XmlAttribute]
        public DateTime DefaultLastValue { get; set; }

        /// <summary>
        /// Leaves the attribute out while the value is still the constructor's DateTime.MinValue.
        /// This method takes the place of a DefaultValue attribute for this DateTime property.
        /// </summary>
        public bool ShouldSerializeDefaultLastValue()
        {
            return DefaultLastValue != DateTime.MinValue;
        }

        #endregion Properties
    }

    [Serializable]
    public class FieldIncreasingDbDetectionMethod : DbDetectionMethod
    {
        #region Properties (1)

        [XmlAttribute]
        [DefaultValue(0)]
        public int DefaultLastValue { get; set; }

        #endregion Properties
    }
}
