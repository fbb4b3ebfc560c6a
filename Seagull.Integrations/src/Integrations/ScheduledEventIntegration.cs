/*
 * Computes when a scheduled integration should next fire and then runs its actions, optionally
 * repeating them for a while. Settings are XML-serialized properties whose defaults come from the
 * constructor. OnRun loops: GetNextSchedule picks the run mode and hands off to one of the
 * mode-specific calculators, which return the first matching moment strictly after a reference
 * time. OnRun waits on the cancel token's handle until then and calls ExecuteActions. Validation
 * runs the same calculation once, so a schedule that can never fire is rejected before it is run.
 */
namespace Seagull.Integrations.Integrations
{
#region Using

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

using Seagull.Framework.Threading;
using Seagull.Integrations.Actions;
using Properties = Seagull.Integrations.Properties;

#endregion // Using

[Serializable]
[XmlRoot("ScheduledEventIntegration")]
public class ScheduledEventIntegration : Integration
{
    #region Properties

    [XmlAttribute]
    [DefaultValue(ScheduleMethod.Daily)]
    public ScheduleMethod ScheduleMethod { get; set; }

    [DefaultValue(Months.AllMonths)]
    [XmlAttribute]
    public Months MonthsOfYear { get; set; }

    /// <summary>
    /// Values 1 to 31 are calendar days and 32 stands for the last day of the month, as OnValidate
    /// and GetNextSchedule_Monthly show; this is not an XML attribute and has no DefaultValue.
    /// </summary>
    [XmlArray]
    public int[] DaysOfMonth { get; set; }

    [XmlAttribute]
    [DefaultValue(DaysOfTheWeek.Sunday)]
    public DaysOfTheWeek DaysOfWeek { get; set; }

    [XmlAttribute]
    [DefaultValue(WeeksOfTheMonth.First)]
    public WeeksOfTheMonth WeeksOfMonth { get; set; }

    [DefaultValue(false)]
    [XmlAttribute]
    public bool RunOnLastDayOfMonth { get; set; }

    [XmlAttribute]
    public DateTime StartTime { get; set; }

    [XmlAttribute]
    [DefaultValue(1)]
    public int WeeksInterval { get; set; }

    /// <summary>
    /// Hidden from XML because XmlSerializer cannot write a TimeSpan as an attribute;
    /// RepeatEveryMilliseconds carries it instead.
    /// </summary>
    [XmlIgnore]
    public TimeSpan RepeatEvery { get; set; }

    [XmlAttribute]
    public double RepeatEveryMilliseconds
    {
        get {
            return RepeatEvery.TotalMilliseconds;
        }
        set {
            RepeatEvery = TimeSpan.FromMilliseconds(value);
        } 
    }

    [XmlIgnore]
    public TimeSpan RepeatDuration { get; set; }

    /// <summary>
    /// A TimeSpan.MaxValue duration means "repeat without limit" and round-trips as -1; any
    /// negative value read back becomes MaxValue again.
    /// </summary>
    [XmlAttribute]
    public double RepeatDurationMilliseconds
    {
        get {
            if (RepeatDuration == System.TimeSpan.MaxValue) {
                return -1;
            }
            return RepeatDuration.TotalMilliseconds;
        }
        set {
            if (value < 0) {
                RepeatDuration = System.TimeSpan.MaxValue;
            } else {
                RepeatDuration = TimeSpan.FromMilliseconds(value);
            }
        }
    }

    [DefaultValue(false)]
    [XmlAttribute]
    public bool StopActionsAtDurationEnd { get; set; }

    #endregion // Properties

    #region Constructors
    
    /// <summary>
    /// Defaults are set here so that XmlSerializer, which leaves absent attributes untouched, ends
    /// up with the same values the DefaultValue attributes declare.
    /// </summary>
    public ScheduledEventIntegration() : base()
    {
        InitializeProperties_ScheduledEventIntegration();
    }

    #endregion // Constructors

    #region Public and Internal Methods

    public void InitializeProperties_ScheduledEventIntegration()
    {
        ScheduleMethod = ScheduleMethod.Daily;
        MonthsOfYear = Months.AllMonths;
        DaysOfMonth = new int[] { };
        DaysOfWeek = DaysOfTheWeek.Sunday;
        WeeksOfMonth = WeeksOfTheMonth.First;
        RunOnLastDayOfMonth = false;
        
        // Only the date is kept, so the default time of day is midnight; the schedulers read just
        // StartTime.TimeOfDay except in OneTime mode.
        StartTime = new DateTime(
            System.DateTime.Today.Year,
            System.DateTime.Today.Month,
            System.DateTime.Today.Day
            );
        
        WeeksInterval = 1;
        StopActionsAtDurationEnd = false;
        RepeatEvery = new TimeSpan();
        RepeatDuration = new TimeSpan();
        
        // TypeName is derived from Name, so the name must be set first.
        Name = Properties.Resources.DefaultValue_ScheduledEventIntegration_Name;
        TypeName = MakeIntegrationTypeName(Name);
    }

    /// <summary>
    /// Counts weeks of the month from a DateTime.
    /// </summary>
    /// <param name="time">The DateTime to count.</param>
    internal static int GetWeekOfMonth(DateTime time) {
        // Weeks start on Sunday: with the 1st on a Friday (5), day 2 gives ceil(7/7) = 1 and day 3
        // gives ceil(8/7) = 2.
        DateTime first = new DateTime(time.Year, time.Month, 1);
        return (int) Math.Ceiling((((int) first.DayOfWeek) + time.Day) / 7d); // Casting first.DayOfWeek to an int ensures that the valus MUST be 0-6. That is, DayOfWeek.Friday will always evaluate to 5.
    }

    /// <summary>
    /// The week number of the month's last day is the week count; a 31-day month whose 1st is a
    /// Saturday (6) gives ceil(37/7) = 6.
    /// </summary>
    internal static int WeeksInMonth(int year, int month) {
        return ScheduledEventIntegration.GetWeekOfMonth(new DateTime(year, month, DateTime.DaysInMonth(year, month)));
    }

    /// <summary>
    /// Each mode takes its fields from properties; only Weekly uses beginSchedule. An unknown mode
    /// throws with an empty message.
    /// </summary>
    internal static DateTime GetNextSchedule(ScheduledEventIntegration properties, DateTime lastRun, bool beginSchedule)
    {
        switch (properties.ScheduleMethod) {

        case ScheduleMethod.Immediately:
            return DateTime.Now;

        case ScheduleMethod.Daily:
            return GetNextSchedule_Daily(lastRun, properties.StartTime.TimeOfDay);

        case ScheduleMethod.Monthly:
            return GetNextSchedule_Monthly(lastRun, properties.MonthsOfYear, properties.DaysOfMonth, properties.StartTime.TimeOfDay);

        case ScheduleMethod.MonthlyDayOfWeek:
            return GetNextSchedule_MonthlyDayOfWeek(lastRun, properties.MonthsOfYear, properties.WeeksOfMonth, properties.DaysOfWeek, properties.StartTime.TimeOfDay, properties.RunOnLastDayOfMonth);

        case ScheduleMethod.OneTime:
            return GetNextSchedule_OneTime(lastRun, properties.StartTime);

        case ScheduleMethod.Weekly:
            return GetNextSchedule_Weekly(lastRun, properties.DaysOfWeek, properties.StartTime.TimeOfDay, properties.WeeksInterval, beginSchedule);

        default:
            throw new InvalidIntegrationActionException("");
        }
    }


    /// <summary>
    /// Create a new DateTime object from a year, month, weekOfMonth, and dayOfWeek. If the date is invalid, null is returned.
    /// </summary>
    /// <returns>null if the DateTime cannot be created.</returns>
    internal static DateTime? CreateDateTime(int year, int month, int weekOfMonth, int dayOfWeek, TimeSpan time)
    {
        // The time of day is applied to the 1st, so every date derived from it keeps the scheduled
        // time.
        DateTime first = new DateTime(year, month, 1, time.Hours, time.Minutes, time.Seconds, time.Milliseconds);
        int daysTilTarget;

        if (weekOfMonth == 1)
        {
            // Uses the integer value of the 1st's DayOfWeek. If the 1st is a Wednesday (3),
            // dayOfWeek 5 gives +2 days, the 3rd, while dayOfWeek 1 gives -2 and null.
            daysTilTarget = dayOfWeek - (int)(first.DayOfWeek);
            
            if (daysTilTarget < 0)
                return null; // first instance of dayOfWeek occurred before 1st (reference) day of month
            else 
                return first.AddDays(daysTilTarget);
        }
        else
        {
            // We want the last date the day of the week as our reference
            daysTilTarget = DaysOfTheWeek.Saturday.ToNumber() - (int) first.DayOfWeek;
            // Counts from the 1st to the reference day, then adds (weekOfMonth - 2) whole weeks
            // and dayOfWeek + 1 days. A date that spills into the next month yields null, so high
            // week numbers only exist in long months.
            DateTime newDT = first.AddDays(daysTilTarget + ((weekOfMonth - 2) * 7) + dayOfWeek + 1);
            if (newDT.Month == first.Month)
                return newDT;
            else
                return null;
        }
    }


    #endregion // Public and Internal Methods

    #region Private Methods

    /// <summary>
    /// Moves both dates back to the Sunday that starts their week and compares those days, ignoring
    /// time of day.
    /// </summary>
    private static bool SameWeek(DateTime value, DateTime check)
    {
        return value.Date.AddDays(-(int) value.DayOfWeek) == check.Date.AddDays(-(int) check.DayOfWeek);
    }

    private static DateTime GetNextSchedule_OneTime(DateTime lastRun, DateTime startTime)
    { 
        // Equal times throw too, so a one-time start is only accepted while it is still in the
        // future relative to lastRun.
        if (startTime > lastRun) {
            return startTime;
        } else {
            throw new InvalidIntegrationActionException(Properties.Resources.Msg_ScheduledEventIntegration_InvalidSchedule_OneTime);
        }
    }

    private static DateTime GetNextSchedule_Daily(DateTime lastRun, TimeSpan startTime)
    {
        DateTime result = new DateTime(lastRun.Year, lastRun.Month, lastRun.Day, startTime.Hours, startTime.Minutes, startTime.Seconds, startTime.Milliseconds);
        
        // The comparison is strict: with a 09:00 start, lastRun at 08:00 gives 09:00 that day,
        // while lastRun at 09:00 or 14:00 gives 09:00 the next day.
        if (result > lastRun)
            return result;
        else
            return result.AddDays(1);
    }

    private static DateTime GetNextSchedule_Monthly(DateTime lastRun, Months months, int[] daysOfMonth, TimeSpan startTime)
    {
        // The 32 marker is pulled out so that it can be handled after the real days of each month;
        // the real days are sorted ascending.
        bool checkLastDay = daysOfMonth.Contains(32);
        IOrderedEnumerable<int> actualDOMs = daysOfMonth.Where(day => day < 32).OrderBy(day => day);

        // Scans from January of lastRun's year through December of the next year. Candidates not
        // after lastRun are skipped, so the first later one in scan order wins.
        for (int year = lastRun.Year; year <= (lastRun.Year + 1); year++)
        {
            foreach (int month in months.ToNumberList())
            {
                foreach (int day in actualDOMs)
                {
                    try
                    {
                        DateTime tempDT = new DateTime(year, month, day, startTime.Hours, startTime.Minutes, startTime.Seconds, startTime.Milliseconds);
                        if (tempDT > lastRun)
                            return tempDT;
                    }
                        // invalid day of month to construct the date time. ignore.
                    catch { }
                }
                if (checkLastDay)
                {
                    DateTime tempDT = new DateTime(year, month, DateTime.DaysInMonth(year, month), startTime.Hours, startTime.Minutes, startTime.Seconds, startTime.Milliseconds);
                    if (tempDT > lastRun)
                        return tempDT;
                }
            }
        }
        // Reached when nothing matches in two calendar years, for example when the day list is
        // empty and has no 32 or no months are selected.
        throw new InvalidIntegrationActionException(Properties.Resources.Msg_ScheduledEventIntegration_InvalidSchedule_OccurInNextYear);
    }

    private static DateTime GetNextSchedule_MonthlyDayOfWeek(DateTime lastRun, Months months, WeeksOfTheMonth weeksOfTheMonth, DaysOfTheWeek daysOfTheWeek, TimeSpan startTime, bool runOnLastDayOfMonth)
    {
        DateTime? tempDT;

        for (int year = lastRun.Year; year <= (lastRun.Year + 1); year++)
        {
            foreach (int month in months.ToNumberList())
            {
                // The month's week count is passed in because the selected weeks are expanded
                // against that particular month.
                System.Collections.Generic.List<int> weekNumbers = weeksOfTheMonth.ToNumberList(ScheduledEventIntegration.WeeksInMonth(year, month));
                foreach (int weekOfMonth in weekNumbers)
                {
                    foreach (int dayOfWeek in daysOfTheWeek.ToNumberList())
                    {
                        tempDT = CreateDateTime(year, month, weekOfMonth, dayOfWeek, startTime);
                        if ((tempDT != null) && (tempDT.Value > lastRun))
                            return tempDT.Value;
                    }
                }
     
                // Checked after the weekday matches of the month, so any of those that fall later
                // than lastRun win first.
                if (runOnLastDayOfMonth)
                {
                    DateTime tempMonth = new DateTime(year, month, DateTime.DaysInMonth(year, month), startTime.Hours, startTime.Minutes, startTime.Seconds, startTime.Milliseconds);
                    if (tempMonth > lastRun)
                        return tempMonth;
                }
            }
        }

        throw new InvalidIntegrationActionException(Properties.Resources.Msg_ScheduledEventIntegration_InvalidSchedule_OccurInNextYear);
    }


    private static DateTime GetNextSchedule_Weekly(DateTime lastRun, DaysOfTheWeek daysOfTheWeek, TimeSpan startTime, int weeksInterval, bool beginSchedule)
    {
        // Holds lastRun and the twelve months after it; only each entry's year and month are used,
        // so the day of month in lastRun does not matter.
        System.Collections.Generic.List<DateTime> months = new System.Collections.Generic.List<DateTime>();
        months.Add(lastRun);
        for (int i = 1; i < 13; i++)
            months.Add(lastRun.AddMonths(i));

        foreach (DateTime tempMonth in months)
        {
            // Tries every week slot from First to Sixth, and CreateDateTime returns null for slots
            // that do not exist in that month.
            for (int weekOfMonth = WeeksOfTheMonth.First.ToNumber(); weekOfMonth <= WeeksOfTheMonth.Sixth.ToNumber(); weekOfMonth++)
            {
                foreach (int dayOfWeek in daysOfTheWeek.ToNumberList())
                {
                    DateTime? tempDT = CreateDateTime(tempMonth.Year, tempMonth.Month, weekOfMonth, dayOfWeek, startTime);
                    if ((tempDT != null) && (tempDT.Value > lastRun))
                    {
                        // The first scheduling, or a run in the same week as the last run, takes
                        // the nearest matching day. Any other run skips weeksInterval - 1 whole
                        // weeks. With an interval of 1 (or 0, read as 1) it adds nothing.
                        if (beginSchedule || SameWeek(lastRun, tempDT.Value))
                            return tempDT.Value;
                        else
                            return tempDT.Value.AddDays(7 * (Math.Max(weeksInterval, 1) - 1));
                    }
                }
            }
        }

        throw new InvalidIntegrationActionException(Properties.Resources.Msg_ScheduledEventIntegration_InvalidSchedule_OccurInNextYear);
    }

    private void ExecuteActions(ActionContext actionContext, ScheduledEventIntegration properties) 
    {
        // A zero RepeatDuration, the default, or a non-positive RepeatEvery turns repetition off,
        // giving a single run.
        bool repeat = (GetRemainingDuration(properties.RepeatDuration, TimeSpan.Zero) > 0) && (properties.RepeatEvery > TimeSpan.Zero);

        Stopwatch s = new Stopwatch();
        s.Start();
 
        do {
            // Set again on each pass so that repeated runs see their own date and time.
            actionContext.Variables["EventDate"] = DateTime.Now.ToString("M/d/yyyy");
            actionContext.Variables["EventTime"] = DateTime.Now.ToString("H:mm:ss");
            // Stays -1 unless StopActionsAtDurationEnd is set while repeating. Then the run is
            // limited to what is left of the duration, and nothing runs once that is used up.
            int timeout = -1;
            if (properties.StopActionsAtDurationEnd) {
                if (repeat) {
                    timeout = GetRemainingDuration(properties.RepeatDuration, s.Elapsed);
                    if (timeout <= 0) {
                        return;
                    }
                }
            }
            bool ranSuccessfully = false;

            try {
                CancellableAction.Run(
                    () => RunActions(actionContext),
                    () => Actions.Cancel(),
                    CancelToken,
                    timeout
                    );

                // ThrowIfCanceled follows the run, so a cancel during the actions still leaves
                // through the finally block and is counted as a trigger.
                ranSuccessfully = Actions.RunSuccessfully;
                ThrowIfCanceled();
            }
            catch (TimeoutException) {
                ranSuccessfully = false;
                WriteMessage(actionContext, ActionMessageLevel.Warning, string.Format(Properties.Resources.Msg_ScheduledEventIntegration_StopRunningActions, Name));
                break;
            }
            catch {
                ranSuccessfully = false;
                throw;
            }
            finally {
                // Every attempt is counted, failed or not. OnRun reads TriggerCount, so a count of
                // zero means no run has happened yet.
                IncreaseTriggerCount(ranSuccessfully);
            }

            if (KeepRunning == false) {
                break;
            }

            if (!repeat) {
                return;
            }

            // If we wait the specified repeat amount and then run our actions again outside of the duration amount (or wait past it)
            // then just return now so we don't wait for nothing.
            if (properties.RepeatEvery.TotalMilliseconds > GetRemainingDuration(properties.RepeatDuration, s.Elapsed)) { 
                return;
            }
            // The wait ends early if the token is signalled, and the check after it turns that
            // into a cancellation.
            CancelToken.WaitHandle.WaitOne(properties.RepeatEvery);
            ThrowIfCanceled();
        }
        while (GetRemainingDuration(properties.RepeatDuration, s.Elapsed) > 0);
    }

    /// <summary>
    /// Returns whole milliseconds left. An unlimited duration, or a difference too large for an int
    /// (more than about 24.8 days), gives Int32.MaxValue; the result goes negative once elapsed
    /// exceeds duration.
    /// </summary>
    private int GetRemainingDuration(TimeSpan duration, TimeSpan elapsed) {
        if (duration == TimeSpan.MaxValue) {
            return System.Int32.MaxValue;
        }
        try {
            return Convert.ToInt32(duration.TotalMilliseconds - elapsed.TotalMilliseconds);
        }
        catch (OverflowException) {
            return System.Int32.MaxValue;
        }
    }

    #endregion // Private Methods

    #region Overrides of Integration

    protected override void OnValidate()
    {
        base.OnValidate();

        // Days must be 1 to 31, or 32 for the last day of the month.
        foreach (int day in DaysOfMonth) {

            if ((day < 1) || (day > 32)) {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_ScheduledEventIntegration_InvalidDaysOfMonth, DisplayName, day.ToString());
            }
        }

        try {
            // A trial calculation from now. Any mode that cannot produce a next run, such as a
            // OneTime start already past, fails here with the calculator's message wrapped.
            GetNextSchedule(this, DateTime.Now, true);
        }
        catch (InvalidIntegrationActionException e) {
            throw new InvalidIntegrationActionException(Properties.Resources.Msg_ScheduledEventIntegration_InvalidSchedule, DisplayName, e.Message);
        }

        // A repeat interval needs a duration longer than itself. Every 15 minutes for 15 minutes
        // is rejected, and so is a zero duration, while an unlimited duration passes.
        if (RepeatEvery.TotalMilliseconds > 0) {
            if (GetRemainingDuration(RepeatDuration, TimeSpan.Zero) <= RepeatEvery.TotalMilliseconds) {
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_ScheduledEventIntegration_InvalidRepeatDuration, DisplayName);
            } 
        }    
    }

    protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
    {
        var properties = actionProperties as ScheduledEventIntegration;
        DateTime requestedFrom = DateTime.Now;

        while (KeepRunning) {
            ThrowIfCanceled();

            // Counting from requestedFrom rather than from the last scheduled slot means slots
            // that pass while actions run are not caught up. TriggerCount == 0 marks the first
            // weekly scheduling.
            TimeSpan nextRun = GetNextSchedule(properties, requestedFrom, TriggerCount == 0).Subtract(DateTime.Now);
            
            // WaitOne takes at most Int32.MaxValue milliseconds, so longer waits happen in chunks
            // and the time left is recomputed after each chunk.
            if (nextRun.TotalMilliseconds > System.Int32.MaxValue) {
                // Long waits are split into the largest allowed chunks, then the time left is
                // computed again.
                CancelToken.WaitHandle.WaitOne(System.Int32.MaxValue);
                ThrowIfCanceled();
                continue;
            }
            // The wait is skipped when the target time has already passed, since WaitOne rejects
            // negative spans other than -1 ms.
            if (nextRun.TotalMilliseconds > 0)
                CancelToken.WaitHandle.WaitOne(nextRun);
            ThrowIfCanceled();

            // Each run gets a clone of the context, so the EventDate and EventTime values set by
            // ExecuteActions go to that clone.
            this.ExecuteActions(actionContext.Clone(), actionProperties as ScheduledEventIntegration);

            requestedFrom = DateTime.Now;

            // These modes fire only once, so the loop ends after their single run.
            if (properties.ScheduleMethod == ScheduleMethod.OneTime || properties.ScheduleMethod == ScheduleMethod.Immediately) {
                break;
            }
        }

        return base.OnRun(actionContext, actionProperties);
    }



    #endregion  // Overrides of Integration
}
}
