/*
 * Describes an integration fired on a fixed interval, with defaults of 1000 milliseconds and a
 * count of 1. Both values are always written as attributes, because they carry no DefaultValue.
 */
using System;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Integrations
{
	[System.Serializable]
	[XmlRoot("TimeTriggerIntegration")]
	public class TimeTriggerIntegration : Integration
	{
		public TimeTriggerIntegration()
		{
			this.InitializeProperties_TimeTriggerIntegration();
		}

		public void InitializeProperties_TimeTriggerIntegration()
		{
			//set defaults
			this.IntervalMilliseconds = 1000;
			this.IntervalCount = 1;

            this.Name = BarTender.Services.Integrations.Properties.Resources.DefaultValue_ScheduledEventIntegration_Name;
            this.TypeName = MakeIntegrationTypeName(this.Name);
		}

		#region Properties

		[XmlAttribute()]
		public int IntervalMilliseconds
		{
			get;
			set;
		}

		[XmlAttribute]
		public int IntervalCount
		{
			get;
			set;
		}
		#endregion
	}
}
