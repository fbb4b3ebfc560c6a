/*
 * Pairs a schedule method with its Schedule details and serializes both as XML elements under a
 * DeploymentSchedule root. New instances deploy immediately with a default Schedule. ToString
 * builds localized text by choosing a Resources format string for the method. It fills that format
 * with the start time in short-time form plus values that depend on the method.
 */
using System;
using System.Xml.Serialization;
using Seagull.Services.Deployment.Properties;

namespace Seagull.Services.Deployment
{
    [Serializable]
    [XmlRoot("DeploymentSchedule")]
    public class DeploymentSchedule
    {
        public DeploymentSchedule()
        {
            DeploymentScheduleMethod = DeploymentScheduleMethod.Immediately;
            Schedule = new Schedule();
        }

        [XmlElement]
        public DeploymentScheduleMethod DeploymentScheduleMethod { get; set; }

        [XmlElement]
        public Schedule Schedule { get; set; }

        public override string ToString()
        {
            var returnValue = String.Empty;

            // This is computed before the switch for every method, so Schedule must be non-null
            // even for Immediately.
            var time = Schedule.StartTime.ToString("t");

            switch (DeploymentScheduleMethod)
            {
                case DeploymentScheduleMethod.Immediately:
                    returnValue += Resources.DeploymentScheduleMethod_Immediately_Format;
                    break;

                case DeploymentScheduleMethod.OnSpecifiedDate:
                    // The date placeholder gets StartTime as a short date, next to its short time.
                    returnValue += String.Format(Resources.DeploymentScheduleMethod_OnSpecifiedDateAndDayOfWeek_Format, time, Schedule.StartTime.ToString("d"));
                    break;

                case DeploymentScheduleMethod.OnSpecifiedDayOfWeek:
                    // This uses the same format as OnSpecifiedDate, but the second value is the
                    // DaysOfTheWeek flags rendered by enum ToString, e.g. Monday | Friday becomes
                    // "Monday, Friday".
                    returnValue += String.Format(Resources.DeploymentScheduleMethod_OnSpecifiedDateAndDayOfWeek_Format, time, Schedule.DaysOfWeek);
                    break;

                case DeploymentScheduleMethod.OnSpecifiedDayOfMonth:
                    // Only the first DaysOfMonth entry is shown, and the month and year come from
                    // the current clock rather than StartTime. An empty array throws
                    // IndexOutOfRangeException here.
                    returnValue += String.Format(Resources.DeploymentScheduleMethod_OnSpecifiedDayOfMonthAndWeekDayOfMonth_Format, time, Schedule.DaysOfMonth[0], DateTime.Now.ToString("MMMM, yyyy"));
                    break;

                case DeploymentScheduleMethod.OnSpecifiedWeekDayOfMonth:
                    // This shares the day-of-month format, filling its slots with the week flag
                    // and the weekday flags instead.
                    returnValue += String.Format(Resources.DeploymentScheduleMethod_OnSpecifiedDayOfMonthAndWeekDayOfMonth_Format, time, Schedule.WeeksOfMonth, Schedule.DaysOfWeek);
                    break;

                // Nothing is appended, so the result for this method is the empty string.
                case DeploymentScheduleMethod.WhenPublishedInLibrarian:
                    break;
            }

            return returnValue;
        }
    }
}
