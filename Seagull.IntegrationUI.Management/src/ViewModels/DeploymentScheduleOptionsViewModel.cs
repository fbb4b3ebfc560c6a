/*
 * Holds the user's choice of when a deployment runs (immediately, once, on a day of the week, on a
 * day of the month, or on a week day of the month) and exposes it to a WPF view with
 * Caliburn.Micro change notifications. DeploymentScheduleMethod is the stored choice.
 * SelectedScheduleMethodPage, IsSelectMonthDays and ScheduleOptionsVisibility are derived from it,
 * and setting either of the first two rewrites it. Dictionaries built on first read pair enum or
 * TimeSpan keys with localized labels for display. ValidateMultiSelect rejects an empty
 * multi-selection from a DevExpress editor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using DevExpress.XtraScheduler;
using Ninject;
using Seagull.Framework.Logging;
using Seagull.IntegrationUI.Management.Properties;
using Seagull.IntegrationUI.Management.Utilities;
using Seagull.Services.Deployment;
using DevExpress.Xpf.Editors;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    public class DeploymentScheduleOptionsViewModel : Conductor<IScreen>.Collection.OneActive
    {
        private static readonly Log _log = new Log();
        private readonly IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// The constructor replaces this initializer with midnight at the start of tomorrow.
        /// </summary>
        private DateTime _startTime = DateTime.Now;
        private int _weeksInterval;

        /// <summary>
        /// The constructor replaces this January default with AllMonths.
        /// </summary>
        private Months _monthsOfYear = Months.January;
        private WeeksOfTheMonth _weeksOfMonth = WeeksOfTheMonth.First;
        /// <summary>
        /// Null until IsSelectMonthDays is first read. While neither month method is active, the
        /// getter returns this stored value.
        /// </summary>
        private bool? _isSelectMonthDays = null;
        /// <summary>
        /// Stored as DaysOfTheWeek but exposed as WeekDays; the enum casts in DaysOfWeek convert by
        /// underlying numeric value.
        /// </summary>
        private DaysOfTheWeek _daysOfWeek = DaysOfTheWeek.Sunday;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentScheduleOptionsViewModel"/> class.
        /// </summary>
        [Inject]
        public DeploymentScheduleOptionsViewModel()
        {
            // Both services come from Caliburn.Micro's IoC locator rather than from constructor
            // parameters, so the container must be configured before this view model is created.
            _windowManager = IoC.Get<IWindowManager>();
            _eventAggregator = IoC.Get<IEventAggregator>();

            // The defaults are: deploy immediately, in all months, on day 1 of the month, on
            // Sunday, in the first week, every one week.
            DeploymentScheduleMethod = DeploymentScheduleMethod.Immediately;
            MonthsOfYear = Months.AllMonths;
            DaysOfMonth = new[] {1};
            DayOfMonth = MonthDays.Day01;
            DaysOfWeek = WeekDays.Sunday;
            WeeksOfMonth = WeeksOfTheMonth.First;
            RunOnLastDayOfMonth = false;
            // Rebuilding the date from its year, month and day parts drops the time of day; for
            // example, creating the view model at 15:20 on the 9th sets StartTime to 00:00 on the
            // 10th.
            DateTime tomorrow = DateTime.Now.AddDays(1);
            var tomorrowMidnight = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0);
            StartTime = tomorrowMidnight;
            WeeksInterval = 1;
            // MonthDaySelection also rewrites DayOfMonth and DaysOfMonth, so this last assignment
            // decides their final values.
            MonthDaySelection = MonthDays.Day01;
        }

        /// <summary>
        /// Auto-properties such as this one raise no change notification, so values set from code
        /// are not pushed to bound views.
        /// </summary>
        public bool RunOnLastDayOfMonth { get; set; }

        /// <summary>
        /// Gets or sets the days of month.
        /// </summary>
        /// <value>The days of month.</value>
        public int[] DaysOfMonth { get; set; }

        /// <summary>
        /// Gets or sets the day of month.
        /// </summary>
        /// <value>The day of month.</value>
        public MonthDays DayOfMonth { get; set; }

        /// <summary>
        /// Gets or sets the deployment schedule option selected.
        /// </summary>
        /// <value>The deployment schedule option selected.</value>
        public DeploymentScheduleMethod DeploymentScheduleMethod { get; set; }

        /// <summary>
        /// This property is bound to the date picker for the selection of the starting date for a 
        /// new task.
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }

            set
            {
                // The notification is raised on every set, even when the value is unchanged.
                _startTime = value;
                NotifyOfPropertyChange(() => StartTime);
            }
        }

        /// <summary>
        /// Returns a value indicating the weeks to wait before the next run.
        /// </summary>
        public int WeeksInterval
        {
            get { return _weeksInterval; }

            set
            {
                // Any int is stored as given; nothing here limits the range of the interval.
                _weeksInterval = value;
                NotifyOfPropertyChange(() => WeeksInterval);
            }
        }

        /// <summary>
        /// Gets or sets the months of year the task is to run in.
        /// </summary>
        public Months MonthsOfYear
        {
            get { return _monthsOfYear; }
            set
            {
                _monthsOfYear = value;
                NotifyOfPropertyChange(() => MonthsOfYear);
            }
        }

        /// <summary>
        /// Gets or sets the weeks of the month that the task is to run in.
        /// </summary>
        public WeeksOfTheMonth WeeksOfMonth
        {
            get { return _weeksOfMonth; }
            set
            {
                _weeksOfMonth = value;
                NotifyOfPropertyChange(() => WeeksOfMonth);
            }
        }

        /// <summary>
        /// Property that will determine which WPF ContextProperty to use at any given time.
        /// </summary>
        public ScheduleMethodPage SelectedScheduleMethodPage
        {
            get
            {
                // Maps the stored method to a view page; any method without its own case shows the
                // specified-date page.
                switch (DeploymentScheduleMethod)
                {
                    case DeploymentScheduleMethod.Immediately:
                        return ScheduleMethodPage.Immediately;
                    case DeploymentScheduleMethod.Once:
                        return ScheduleMethodPage.OnSpecifiedDate;
                    case DeploymentScheduleMethod.OnSpecifiedDayOfWeek:
                        return ScheduleMethodPage.OnSpecifiedDayOfWeek;
                    case DeploymentScheduleMethod.OnSpecifiedDayOfMonth:
                        return ScheduleMethodPage.OnSpecifiedDayOfMonth;
                    case DeploymentScheduleMethod.OnSpecifiedWeekDayOfMonth:
                        return ScheduleMethodPage.OnSpecifiedWeekDayOfMonth;
                    default:
                        return ScheduleMethodPage.OnSpecifiedDate;
                }
            }
            set
            {
                // A page value that matches no case leaves the method unchanged, but the
                // notifications below are still raised.
                switch (value)
                {
                    case ScheduleMethodPage.Immediately:
                        DeploymentScheduleMethod = DeploymentScheduleMethod.Immediately;
                        break;
                    case ScheduleMethodPage.OnSpecifiedDate:
                        DeploymentScheduleMethod = DeploymentScheduleMethod.Once;
                        break;
                    case ScheduleMethodPage.OnSpecifiedDayOfWeek:
                        DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedDayOfWeek;
                        break;
                    case ScheduleMethodPage.OnSpecifiedDayOfMonth:
                        DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedDayOfMonth;
                        break;
                    case ScheduleMethodPage.OnSpecifiedWeekDayOfMonth:
                        DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedWeekDayOfMonth;
                        break;
                }
                // These three properties are all derived from DeploymentScheduleMethod, so the
                // view must re-read them after it changes.
                NotifyOfPropertyChange(() => SelectedScheduleMethodPage);
                NotifyOfPropertyChange(() => ScheduleOptionsVisibility);
                NotifyOfPropertyChange(() => IsSelectMonthDays);
            }
        }

        public bool IsSelectMonthDays
        {
            get
            {
                // Either month method forces the answer and overwrites the stored value. Any other
                // method returns the last stored value, which becomes true on the first read.
                if (DeploymentScheduleMethod == DeploymentScheduleMethod.OnSpecifiedDayOfMonth)
                {
                    _isSelectMonthDays = true;
                }
                else if (DeploymentScheduleMethod == DeploymentScheduleMethod.OnSpecifiedWeekDayOfMonth)
                {
                    _isSelectMonthDays = false;
                }
                else
                {
                    if (_isSelectMonthDays == null)
                    {
                        _isSelectMonthDays = true;
                    }
                }
                return (bool) _isSelectMonthDays;
            }
            set
            {
                // The set takes effect only while one of the two month methods is active: true
                // selects day-of-month and false selects week-day-of-month. For example, setting
                // false while on OnSpecifiedDayOfMonth switches to OnSpecifiedWeekDayOfMonth.
                // Under any other method the value is dropped without notification.
                if (DeploymentScheduleMethod == DeploymentScheduleMethod.OnSpecifiedDayOfMonth
                    || DeploymentScheduleMethod == DeploymentScheduleMethod.OnSpecifiedWeekDayOfMonth)
                {
                    _isSelectMonthDays = value;
                    if (value)
                    {
                        DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedDayOfMonth;
                    }
                    else
                    {
                        DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedWeekDayOfMonth;
                    }
                    NotifyOfPropertyChange(() => IsSelectMonthDays);
                }
            }
        }

        /// <summary>
        /// A single-day view over DayOfMonth.
        /// </summary>
        public MonthDays MonthDaySelection
        {
            get { return DayOfMonth; }
            set
            {
                DayOfMonth = value;
                // Replaces DaysOfMonth with a one-element array holding the enum's underlying
                // number, discarding any earlier multi-day array.
                DaysOfMonth = new[] { (int) DayOfMonth };
                NotifyOfPropertyChange(() => MonthDaySelection);
            }
        }

        public WeekDays DaysOfWeek
        {
            // Each read and write converts between the two weekday enums by numeric value.
            get { return (WeekDays) _daysOfWeek; }
            set
            {
                _daysOfWeek = (DaysOfTheWeek) value;
                NotifyOfPropertyChange(() => DaysOfWeek);
            }
        }

        /// <summary>
        /// Returns a value indicating if the current selection is "Immediately"
        /// which in UI is the only time when repeat for this view is hidden
        /// </summary>
        public Visibility ScheduleOptionsVisibility
        {
            get
            {
                // Hidden, unlike Collapsed, keeps the options' layout space reserved while
                // Immediately is selected.
                if (SelectedScheduleMethodPage == ScheduleMethodPage.Immediately)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public Dictionary<Months, string> MonthsDictionary
        {
            get
            {
                // The dictionary is built once and cached, so its labels are read from the
                // resources only on the first call.
                if (_monthsDictionary == null)
                {
                    _monthsDictionary = new Dictionary<Months, string>();
                    _monthsDictionary.Add(Months.January, Resources.Deployment_ScheduleOptions_January);
                    _monthsDictionary.Add(Months.February, Resources.Deployment_ScheduleOptions_February);
                    _monthsDictionary.Add(Months.March, Resources.Deployment_ScheduleOptions_March);
                    _monthsDictionary.Add(Months.April, Resources.Deployment_ScheduleOptions_April);
                    _monthsDictionary.Add(Months.May, Resources.Deployment_ScheduleOptions_May);
                    _monthsDictionary.Add(Months.June, Resources.Deployment_ScheduleOptions_June);
                    _monthsDictionary.Add(Months.July, Resources.Deployment_ScheduleOptions_July);
                    _monthsDictionary.Add(Months.August, Resources.Deployment_ScheduleOptions_August);
                    _monthsDictionary.Add(Months.September, Resources.Deployment_ScheduleOptions_September);
                    _monthsDictionary.Add(Months.October, Resources.Deployment_ScheduleOptions_October);
                    _monthsDictionary.Add(Months.November, Resources.Deployment_ScheduleOptions_November);
                    _monthsDictionary.Add(Months.December, Resources.Deployment_ScheduleOptions_December);
                }
                return _monthsDictionary;
            }
        }
        private Dictionary<Months, string> _monthsDictionary;

        public Dictionary<WeeksOfTheMonth, string> WeeksOfTheMonthDictionary
        {
            get
            {
                // Built and cached on first read, like the months dictionary, with one entry for
                // each of the five numbered weeks plus Last.
                if (_weeksOfTheMonthDictionary == null)
                {
                    _weeksOfTheMonthDictionary = new Dictionary<WeeksOfTheMonth, string>();
                    _weeksOfTheMonthDictionary.Add(WeeksOfTheMonth.First, Resources.Deployment_ScheduleOptions_FirstWeek);
                    _weeksOfTheMonthDictionary.Add(WeeksOfTheMonth.Second, Resources.Deployment_ScheduleOptions_SecondWeek);
                    _weeksOfTheMonthDictionary.Add(WeeksOfTheMonth.Third, Resources.Deployment_ScheduleOptions_ThirdWeek);
                    _weeksOfTheMonthDictionary.Add(WeeksOfTheMonth.Fourth, Resources.Deployment_ScheduleOptions_FourthWeek);
                    _weeksOfTheMonthDictionary.Add(WeeksOfTheMonth.Fifth, Resources.Deployment_ScheduleOptions_FifthWeek);
                    _weeksOfTheMonthDictionary.Add(WeeksOfTheMonth.Last, Resources.Deployment_ScheduleOptions_LastWeek);
                }
                return _weeksOfTheMonthDictionary;
            }
        }
        private Dictionary<WeeksOfTheMonth, string> _weeksOfTheMonthDictionary;

        public Dictionary<WeekDays, string> DaysOfTheWeekDictionary
        {
            get
            {
                // Cached after its first read; the keys cover all seven WeekDays values from
                // Sunday to Saturday.
                if (_daysOfTheWeekDictionary == null)
                {
                    _daysOfTheWeekDictionary = new Dictionary<WeekDays, string>();
                    _daysOfTheWeekDictionary.Add(WeekDays.Sunday, Resources.Deployment_ScheduleOptions_Sunday);
                    _daysOfTheWeekDictionary.Add(WeekDays.Monday, Resources.Deployment_ScheduleOptions_Monday);
                    _daysOfTheWeekDictionary.Add(WeekDays.Tuesday, Resources.Deployment_ScheduleOptions_Tuesday);
                    _daysOfTheWeekDictionary.Add(WeekDays.Wednesday, Resources.Deployment_ScheduleOptions_Wednesday);
                    _daysOfTheWeekDictionary.Add(WeekDays.Thursday, Resources.Deployment_ScheduleOptions_Thursday);
                    _daysOfTheWeekDictionary.Add(WeekDays.Friday, Resources.Deployment_ScheduleOptions_Friday);
                    _daysOfTheWeekDictionary.Add(WeekDays.Saturday, Resources.Deployment_ScheduleOptions_Saturday);
                }
                return _daysOfTheWeekDictionary;
            }
        }
        private Dictionary<WeekDays, string> _daysOfTheWeekDictionary;

        public Dictionary<TimeSpan, string> RepeatEveryDictionary
        {
            get
            {
                if (_repeatEveryDictionary == null)
                {
                    // The keys are the repeat intervals offered, from five minutes to one hour.
                    _repeatEveryDictionary = new Dictionary<TimeSpan, string>();
                    _repeatEveryDictionary.Add(new TimeSpan(0, 5, 0), Resources.Deployment_ScheduleOptions_5Minutes);
                    _repeatEveryDictionary.Add(new TimeSpan(0, 10, 0), Resources.Deployment_ScheduleOptions_10Minutes);
                    _repeatEveryDictionary.Add(new TimeSpan(0, 15, 0), Resources.Deployment_ScheduleOptions_15Minutes);
                    _repeatEveryDictionary.Add(new TimeSpan(0, 30, 0), Resources.Deployment_ScheduleOptions_30Minutes);
                    _repeatEveryDictionary.Add(new TimeSpan(1, 0, 0), Resources.Deployment_ScheduleOptions_1Hour);
                }
                return _repeatEveryDictionary;
            }
        }
        private Dictionary<TimeSpan, string> _repeatEveryDictionary;

        public Dictionary<TimeSpan, string> RepeatDurationDictionary
        {
            get
            {
                if (_repeatDurationDictionary == null)
                {
                    _repeatDurationDictionary = new Dictionary<TimeSpan, string>();
                    // The Indefinitely entry is keyed by a span of minus one tick, which keeps it
                    // apart from the positive durations below.
                    _repeatDurationDictionary.Add(new TimeSpan(-1), Resources.Deployment_ScheduleOptions_Indefinitely);
                    _repeatDurationDictionary.Add(new TimeSpan(0, 15, 0), Resources.Deployment_ScheduleOptions_15Minutes);
                    _repeatDurationDictionary.Add(new TimeSpan(0, 30, 0), Resources.Deployment_ScheduleOptions_30Minutes);
                    _repeatDurationDictionary.Add(new TimeSpan(1, 0, 0), Resources.Deployment_ScheduleOptions_1Hour);
                    _repeatDurationDictionary.Add(new TimeSpan(12, 0, 0), Resources.Deployment_ScheduleOptions_12Hours);
                    _repeatDurationDictionary.Add(new TimeSpan(1, 0, 0, 0), Resources.Deployment_ScheduleOptions_1Day);
                }
                return _repeatDurationDictionary;
            }
        }
        private Dictionary<TimeSpan, string> _repeatDurationDictionary;

        /// <summary>
        /// A validation handler for a DevExpress editor. It marks the event handled so its own
        /// result stands, then sets IsValid from whether the value holds at least one item.
        /// </summary>
        public void ValidateMultiSelect(ValidationEventArgs e)
        {
            e.Handled = true;
            // The value must be enumerable for this cast; a non-sequence value throws.
            var value = (System.Collections.IEnumerable) e.Value;
            if (value == null)
            {
                // A null value is marked invalid without setting an error message.
                e.IsValid = false;
                return;
            }
            var count = 0;
            // Counting by enumeration works for any IEnumerable, which need not expose a Count.
            foreach (var item in value)
            {
                ++count;
            }
            e.IsValid = true;
            if (count <= 0)
            {
                e.IsValid = false;
                // Only the empty-selection case gets a user-facing message.
                e.ErrorContent = Resources.Deployment_ScheduleOptions_SelectAtLeastOne;
            }
        }
    }
}
