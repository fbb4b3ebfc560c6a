/*
 * Serializable recurrence settings for a schedule: start time, days, weeks and months on which it
 * runs.
 */
using System;
using System.Xml.Serialization;
using Seagull.Integrations.Integrations;

namespace Seagull.Integrations
{
   [Serializable]
   [XmlRoot("Schedule")]
   public class Schedule
   {
      public Schedule()
      {
         // By default the schedule runs on day 1 of every month, on Sundays, every week, in the
         // first week.
         DaysOfMonth = new int[]{1};
         DaysOfWeek = DaysOfTheWeek.Sunday;
         MonthsOfYear = Months.AllMonths;
         WeeksInterval = 1;
         WeeksOfMonth = WeeksOfTheMonth.First;
         RunOnLastDayOfMonth = false;

         // The start time is local midnight of the next day: run at 15:30 on the 4th, it becomes
         // 00:00 on the 5th.
         var tempStart = DateTime.Now.AddDays(1);
         StartTime = new DateTime(tempStart.Year, tempStart.Month, tempStart.Day, 0, 0, 0);
      }

      [XmlAttribute]
      public DateTime StartTime { get; set; }

      [XmlAttribute]
      public DaysOfTheWeek DaysOfWeek { get; set; }

      [XmlAttribute]
      public Months MonthsOfYear { get; set; }

      [XmlArray]
      public int[] DaysOfMonth { get; set; }

      [XmlAttribute]
      public int WeeksInterval { get; set; }

      [XmlAttribute]
      public WeeksOfTheMonth WeeksOfMonth { get; set; }

      [XmlAttribute]
      public bool RunOnLastDayOfMonth { get; set; }
   }
}
