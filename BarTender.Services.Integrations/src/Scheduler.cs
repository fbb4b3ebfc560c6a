/*
 * Defines a deployment schedule as a scheduling method, which defaults to immediately, together
 * with a Schedule of recurrence settings. The Schedule constructor fills every recurrence field,
 * so a new schedule is complete without further setup.
 */
using System;
using System.Xml.Serialization;

using Integrations = BarTender.Services.Integrations.Integrations;

namespace BarTender.Services.Integrations
{
    [XmlRoot("DeploymentSchedule")]
    [Serializable]
    public class DeploymentSchedule
    {
        public DeploymentSchedule()
        {
            this.DeploymentScheduleMethod = DeploymentScheduleMethod.Immediately;
            this.Schedule = new Schedule();
        }

        [XmlElement]
        public DeploymentScheduleMethod DeploymentScheduleMethod { get; set; }

        [XmlElement]
        public Schedule Schedule { get; set; }
    }

    [XmlRoot("Schedule")]
    [Serializable]
    public class Schedule
    {
        public Schedule()
        {
            // DaysOfMonth starts with the single day 1 rather than as an empty array.
            DaysOfMonth = new int[] { 1 };
            DaysOfWeek = Integrations.DaysOfTheWeek.Sunday;
            MonthsOfYear = Integrations.Months.AllMonths;
            WeeksInterval = 1;
            WeeksOfMonth = Integrations.WeeksOfTheMonth.First;
            RunOnLastDayOfMonth = false;

            // Uses local time. For example, an instance created at 15:30 on the last day of a
            // month gets a StartTime of midnight on the first of the next month, because AddDays
            // rolls over month and year boundaries.
            DateTime tomorrow = DateTime.Now.AddDays(1);

            StartTime = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0);
        }

        [XmlAttribute]
        public DateTime StartTime { get; set; }

        [XmlAttribute]
        public Integrations.DaysOfTheWeek DaysOfWeek { get; set; }

        [XmlAttribute]
        public Integrations.Months MonthsOfYear { get; set; }

        [XmlArray]
        public int[] DaysOfMonth { get; set; }

        [XmlAttribute]
        public int WeeksInterval { get; set; }

        [XmlAttribute]
        public Integrations.WeeksOfTheMonth WeeksOfMonth { get; set; }
        
        [XmlAttribute]
        public bool RunOnLastDayOfMonth { get; set; }
    }
}
