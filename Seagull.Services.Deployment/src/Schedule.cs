/*
 * Timing details for a deployment schedule, serialized as XML attributes on a Schedule root;
 * DaysOfMonth is the exception and becomes an array element. The defaults are the 1st of the
 * month, Sunday, all months, every week and the first week.
 */
using System;
using System.Xml.Serialization;

namespace Seagull.Services.Deployment
{
    [Serializable]
    [XmlRoot("Schedule")]
    public class Schedule
    {
        public Schedule()
        {
            DaysOfMonth = new[] { 1 };
            DaysOfWeek = DaysOfTheWeek.Sunday;
            MonthsOfYear = Months.AllMonths;
            WeeksInterval = 1;
            WeeksOfMonth = WeeksOfTheMonth.First;
            RunOnLastDayOfMonth = false;

            // Taking tomorrow's date parts drops the time of day. For example, 15:40 on the 9th
            // gives 00:00 on the 10th, and AddDays handles month and year rollover.
            var nextDayDate = DateTime.Now.AddDays(1);
            StartTime = new DateTime(nextDayDate.Year, nextDayDate.Month, nextDayDate.Day, 0, 0, 0);
        }

        [XmlAttribute]
        public DateTime StartTime { get; set; }

        [XmlAttribute]
        public DaysOfTheWeek DaysOfWeek { get; set; }

        [XmlAttribute]
        public Months MonthsOfYear { get; set; }

        [XmlArray]
        public Int32[] DaysOfMonth { get; set; }

        [XmlAttribute]
        public Int32 WeeksInterval { get; set; }

        [XmlAttribute]
        public WeeksOfTheMonth WeeksOfMonth { get; set; }

        [XmlAttribute]
        public Boolean RunOnLastDayOfMonth { get; set; }
    }
}
