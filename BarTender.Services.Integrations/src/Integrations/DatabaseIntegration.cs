using System.ComponentModel;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Actions;
using Seagull.Framework.Serialization;
using BarTender.Services.Integrations.Properties;
using System;

namespace BarTender.Services.Integrations.Integrations
{
	/// <summary>
    /// Monitors a database and triggers when new records are added. 
	/// </summary>
	[Serializable]
    [XmlRoot("DatabaseIntegration")]
	public class DatabaseIntegration : Integration
	{
        /// <summary>
        /// Default constructor
        /// </summary>
		public DatabaseIntegration()
		{
			Name = Resources.DefaultValue_DatabaseIntegration_Name;
			// 0 turns polling off.
			PollInterval = 0;
            DetectionMethod = new AllRecordsDbDetectionMethod();
		}

        /// <summary>
        /// The connection info
        /// </summary>
        [XmlElement]
        [DefaultValue("")]
        public SerializableString ConnectionInfo { get; set; }

        /// <summary>
        /// How frequently in milliseconds should the database be polled to check for new records? Set to 0 prevent polling.
        /// </summary>
        [DefaultValue(0)]
        [XmlAttribute]
        public int PollInterval { get; set; }

        /// <summary>
        /// The database detection method to use when detecting for new data in the table.
        /// </summary>
        [XmlElement(typeof(FieldTimestampDbDetectionMethod), ElementName = "DbDetectionMethod.FieldTimestamp")]
        [XmlElement(typeof(FieldValueChangeDbDetectionMethod), ElementName = "DbDetectionMethod.FieldValueChanged")]
        [XmlElement(typeof(FieldIncreasingDbDetectionMethod), ElementName = "DbDetectionMethod.FieldIncreasing")]
        [XmlElement(typeof(AllRecordsDbDetectionMethod), ElementName = "DbDetectionMethod.AllRecords")]
        public DbDetectionMethod DetectionMethod { get; set; }

        /// <summary>
        /// The AllRecords method is saved only when CopyToTable is set; otherwise it is left out
        /// and the constructor's default AllRecords method is used when the XML is read.
        /// </summary>
        public bool ShouldSerializeDetectionMethod()
        {
            var allRecordsMethod = DetectionMethod as AllRecordsDbDetectionMethod;
            return (allRecordsMethod == null || allRecordsMethod.CopyToTable);
        }


	}
}
