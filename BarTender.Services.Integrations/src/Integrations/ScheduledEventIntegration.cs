/*
 * Holds the timing settings for an integration that fires on a schedule: method, months, days of
 * the month, weekdays, weeks of the month, start time, week interval, and a repeat interval and
 * duration. The two TimeSpan settings are marked XmlIgnore. They reach the XML through
 * millisecond-valued double attributes that convert in both directions.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Integrations
{
	[System.Serializable]
    [XmlRoot("ScheduledEventIntegration")]
	public class ScheduledEventIntegration : Integration
	{
        public ScheduledEventIntegration()
		{
            this.InitializeProperties_ScheduledEventIntegration();
		}

        public void InitializeProperties_ScheduledEventIntegration()
		{
            this.ScheduleMethod = ScheduleMethod.Daily;
            this.MonthsOfYear = Months.AllMonths;
            this.DaysOfMonth = new int[] {};
            this.DaysOfWeek = DaysOfTheWeek.Sunday;
            this.WeeksOfMonth = WeeksOfTheMonth.First;
            this.RunOnLastDayOfMonth = false;
            // Defaults to midnight at the start of today. Its Kind is Unspecified, because this
            // DateTime constructor sets no kind.
            this.StartTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
            this.WeeksInterval = 1;
            this.StopActionsAtDurationEnd = false;
            this.RepeatEvery = new TimeSpan();
            this.RepeatDuration = new TimeSpan();

            this.Name = BarTender.Services.Integrations.Properties.Resources.DefaultValue_ScheduledEventIntegration_Name;
            this.TypeName = MakeIntegrationTypeName(this.Name);
		}

        #region Properties

        [XmlAttribute]
        [DefaultValue(ScheduleMethod.Daily)]
        public ScheduleMethod ScheduleMethod
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(Months.AllMonths)]
        public Months MonthsOfYear
        {
            get;
            set;
        }

        [XmlArray]
        public int[] DaysOfMonth
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(DaysOfTheWeek.Sunday)]
        public DaysOfTheWeek DaysOfWeek
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(WeeksOfTheMonth.First)]
        public WeeksOfTheMonth WeeksOfMonth
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool RunOnLastDayOfMonth
        {
            get;
            set;
        }
        
        /// <summary>
        /// Has no DefaultValue, so this attribute is always written.
        /// </summary>
        [XmlAttribute]
        public DateTime StartTime
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue(1)]
        public int WeeksInterval
        {
            get;
            set;
        }

        [XmlIgnore]
        public TimeSpan RepeatEvery
        {
            get;
            set;
        }

        [XmlAttribute]
        public double RepeatEveryMilliseconds
        {
            get
            {
                // For example, a RepeatEvery of 15 minutes is written as 900000.
                return this.RepeatEvery.TotalMilliseconds;
            }
            set
            {
                // TimeSpan.FromMilliseconds throws for NaN, so that value cannot be read back.
                RepeatEvery = TimeSpan.FromMilliseconds(value);
            }
        }

        [XmlIgnore]
        public TimeSpan RepeatDuration
        {
            get;
            set;
        }

        [XmlAttribute]
        public double RepeatDurationMilliseconds
        {
            get
            {
                // TimeSpan.MaxValue is written as -1 rather than as its millisecond count.
                if (this.RepeatDuration == TimeSpan.MaxValue)
                {
                    return -1;
                }
                return this.RepeatDuration.TotalMilliseconds;
            }
            set
            {
                // Any negative number restores TimeSpan.MaxValue, so both -1 and -5 read back as
                // MaxValue, while 3600000 reads back as one hour.
                if (value < 0)
                {
                    RepeatDuration = TimeSpan.MaxValue;
                }
                else
                {
                    RepeatDuration = TimeSpan.FromMilliseconds(value);
                }
            }
        }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool StopActionsAtDurationEnd
        {
            get;
            set;
        }
        #endregion
	}
}
