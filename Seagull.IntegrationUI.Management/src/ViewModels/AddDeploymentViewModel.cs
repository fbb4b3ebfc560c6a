/*
 * Drives the dialog for creating or editing a deployment. It holds the name, description, source
 * integration file, target server list, overwrite flag, schedule and retry settings, and exposes
 * them for binding. Each constructor pulls the window manager, event aggregator and notification
 * service from the IoC container. The edit constructor also copies a stored schedule into a
 * separate schedule options view model and copies stored retry values into its own retry settings.
 * ShowDialog opens the window and copies the options view model back into DeploymentSchedule only
 * when the window closes with true.
 */
namespace Seagull.IntegrationUI.Management.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;
    using System.Net.Sockets;
    using System.Security;
    using System.ServiceModel;
    using System.Windows;
    using Caliburn.Micro;
    using Ninject;
    using Ninject.Extensions.Factory;
    using Framework.Logging;
    using Framework.Messages;
    using Framework.Utility;
    using Seagull.Repository;
    using Seagull.IntegrationUI.Management.Utilities;
    using Services.Deployment;
    using Services.Integration.Management;
    using Properties;
    using ViewModels.Interfaces;
    using Wpf.Mvvm.Services;
    using Exceptions;
    using System.Security.Principal;
    using Seagull.IntegrationUI.Messaging;
    using Seagull.IntegrationUI.Management.Models;
    using Seagull.Services.Integration.Management.Exceptions;
    using Seagull.IntegrationUI.Management.Views;
    using Seagull.Wpf.Controls;
    using Seagull.Wpf;
    using Seagull.Repository.FileTargets;
    using Seagull.Framework.Exceptions;

	public class AddDeploymentViewModel : Screen, IHelpIndexProvider
	{
		#region Private Members

		private static Log _log = new Log();
		private readonly IWindowManager _windowManager;
		private readonly IEventAggregator _eventAggregator;
		private readonly INotification _notification;
		/// <summary>
		/// Backing list for TargetServers; each constructor adds to it, so it has to exist before
		/// the constructor bodies run.
		/// </summary>
		private ObservableCollection<string> _targetServers = new ObservableCollection<string>();
		private string _sourcePath = string.Empty;

		#endregion

		#region Constructors and Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="AddDeploymentViewModel"/> class.
		/// </summary>
		[Inject]
		public AddDeploymentViewModel()
		{
			// The title doubles as the mode flag: HelpIndex compares DisplayName with this
			// resource to pick the new-deployment help topic.
			DisplayName = Resources.Deployment_NewDeployment;
			_windowManager = IoC.Get<IWindowManager>();
			_eventAggregator = IoC.Get<IEventAggregator>();
			_notification = IoC.Get<INotification>();

            DeploymentName = string.Empty;
			SourcePath = string.Empty;
            this.DeploymentScheduleOptionsViewModel = new DeploymentScheduleOptionsViewModel();
            // New deployments start with manual scheduling, so ShowDialog copies no schedule
            // details unless the user picks another method.
            this.DeploymentScheduleOptionsViewModel.DeploymentScheduleMethod = DeploymentScheduleMethod.Manual;
            this.DeploymentSchedule = new DeploymentSchedule();
            this.DeploymentRetrySettings = new DeploymentRetrySettings();
            this.Overwrite = false;

            // The local machine's host name is added as the starting target; the user can add or
            // remove servers afterwards.
            this.TargetServers.Add(Dns.GetHostName());
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="AddDeploymentViewModel"/> class.
        /// </summary>
        public AddDeploymentViewModel(string name, string sourcePath, List<String> targetServers, string description, DeploymentSchedule deploymentSchedule, 
                DeploymentRetrySettings deploymentRetrySettings, bool overwrite)
        {
            this._targetServers = new ObservableCollection<string>();
            this._sourcePath = string.Empty;

            // Edit title; HelpIndex returns the edit-dialog topic for any DisplayName other than
            // the new-deployment resource.
            DisplayName = Resources.Deployment_EditDeployment;
            _windowManager = IoC.Get<IWindowManager>();
            _eventAggregator = IoC.Get<IEventAggregator>();
            _notification = IoC.Get<INotification>();

            this.DeploymentName = name;
            this.SourcePath = sourcePath;
            this.DeploymentDescription = description;

            this.Overwrite = overwrite;

            // Servers are copied one by one into the fresh collection, so edits made in the dialog
            // do not alter the caller's list. targetServers must not be null, or the loop throws.
            foreach (string server in targetServers)
            {
                this.TargetServers.Add(server); 
            }

            this.DeploymentScheduleOptionsViewModel = new DeploymentScheduleOptionsViewModel();

            this.DeploymentSchedule = new DeploymentSchedule();

            // A null schedule leaves the options view model at its own defaults and
            // DeploymentSchedule empty.
            if (deploymentSchedule != null)
            {
                this.DeploymentScheduleOptionsViewModel.DeploymentScheduleMethod = deploymentSchedule.DeploymentScheduleMethod;

                // Manual schedules carry no timing details, so only the method is copied.
                if (deploymentSchedule.DeploymentScheduleMethod != DeploymentScheduleMethod.Manual)
                {
                    if (deploymentSchedule.DeploymentScheduleMethod == DeploymentScheduleMethod.OneTime)
                    {
                        // A one-time run keeps the full stored date and time.
                        this.DeploymentScheduleOptionsViewModel.StartTime = deploymentSchedule.Schedule.StartTime;
                    }
                    else
                    {
                        // Recurring schedules keep only the time of day. The stored start's hour,
                        // minute and second are added to the date already in the options view
                        // model, so a stored start at 14:30:00 on any day becomes 14:30:00 on that
                        // view-model date. Fractions of a second are dropped.
                        TimeSpan now = new TimeSpan(deploymentSchedule.Schedule.StartTime.Hour, deploymentSchedule.Schedule.StartTime.Minute,
                            deploymentSchedule.Schedule.StartTime.Second);
                        this.DeploymentScheduleOptionsViewModel.StartTime = this.DeploymentScheduleOptionsViewModel.StartTime.Date + now;
                    }

                    this.DeploymentScheduleOptionsViewModel.WeeksInterval = deploymentSchedule.Schedule.WeeksInterval;
                    // Only the first entry of DaysOfMonth is read and cast to MonthDays, so the
                    // stored array must hold at least one value.
                    this.DeploymentScheduleOptionsViewModel.DayOfMonth = (MonthDays)deploymentSchedule.Schedule.DaysOfMonth[0];
                    // The cast converts by numeric value, so the stored day flags and the
                    // scheduler's WeekDays flags must use the same bit for each day.
                    this.DeploymentScheduleOptionsViewModel.DaysOfWeek = (DevExpress.XtraScheduler.WeekDays)deploymentSchedule.Schedule.DaysOfWeek;
                    this.DeploymentScheduleOptionsViewModel.MonthsOfYear = deploymentSchedule.Schedule.MonthsOfYear;
                    this.DeploymentScheduleOptionsViewModel.WeeksOfMonth = deploymentSchedule.Schedule.WeeksOfMonth;
                    this.DeploymentScheduleOptionsViewModel.RunOnLastDayOfMonth = deploymentSchedule.Schedule.RunOnLastDayOfMonth;
                }

            }

            // Must be assigned before the retry properties below, which read and write through
            // this object and would throw on null.
            this.DeploymentRetrySettings = new DeploymentRetrySettings();

            if (deploymentRetrySettings != null)
            {
                // Values go through the wrapper properties, so each one raises its change
                // notification.
                this.RetryDeployment = deploymentRetrySettings.RetryDeployment;
                this.RetryWhenServiceStarts = deploymentRetrySettings.RetryWhenServiceStarts;
                this.DeploymentRetries = deploymentRetrySettings.DeploymentRetries;
                this.TimeBetweenRetries = deploymentRetrySettings.TimeBetweenRetries;
            }
        }
        
        /// <summary>
        /// Starts a new deployment with a given name and source path. The schedule method is left
        /// at the options view model's default.
        /// </summary>
        public AddDeploymentViewModel(string sourcePath, string deploymentName)
        {
            DisplayName = Resources.Deployment_NewDeployment;
            _windowManager = IoC.Get<IWindowManager>();
            _eventAggregator = IoC.Get<IEventAggregator>();
            _notification = IoC.Get<INotification>();

            DeploymentName = deploymentName;
            SourcePath = sourcePath;
            this.DeploymentScheduleOptionsViewModel = new DeploymentScheduleOptionsViewModel();
            this.DeploymentSchedule = new DeploymentSchedule();
            this.DeploymentRetrySettings = new DeploymentRetrySettings();
            this.Overwrite = false;
            this.TargetServers.Add(Dns.GetHostName());
        }

		#endregion

		#region properties

		public string DeploymentName { get; set; }
		public string DeploymentDescription { get; set; }

		/// <summary>
		/// Replacing the whole collection raises a change notification. Adding or removing items
		/// relies on the collection's own notifications.
		/// </summary>
		public ObservableCollection<string> TargetServers
		{
			get { return _targetServers; }
			set
			{
				_targetServers = value;
				NotifyOfPropertyChange(() => TargetServers);
			}
		}

        public DeploymentScheduleOptionsViewModel DeploymentScheduleOptionsViewModel { get; set; }

		public string SourcePath
		{
			get { return _sourcePath; }
			set
			{
				_sourcePath = value;
				NotifyOfPropertyChange((() => SourcePath));
			}
		}
        public DeploymentSchedule DeploymentSchedule { get; set; }

        public Seagull.Services.Integration.Management.IntegrationFile ServiceIntegrationFile { get; set; }

        #region Retry properties

        /// <summary>
        /// Retry values are stored only in DeploymentRetrySettings; these properties add change
        /// notification for binding.
        /// </summary>
        public bool RetryDeployment
        {
            get { return DeploymentRetrySettings.RetryDeployment; }
            set 
            {
                DeploymentRetrySettings.RetryDeployment = value;
                NotifyOfPropertyChange(() => RetryDeployment ); 
            }
        }
        public bool RetryWhenServiceStarts
        {
            get { return DeploymentRetrySettings.RetryWhenServiceStarts; }
            set
            {
                DeploymentRetrySettings.RetryWhenServiceStarts = value;
                NotifyOfPropertyChange(() => RetryWhenServiceStarts);
            }
        }
        public int DeploymentRetries
        {
            get { return DeploymentRetrySettings.DeploymentRetries; }
            set
            {
                DeploymentRetrySettings.DeploymentRetries = value;
                NotifyOfPropertyChange(() => DeploymentRetries);
            }
        }
        public int TimeBetweenRetries
        {
            get { return DeploymentRetrySettings.TimeBetweenRetries; }
            set
            {
                DeploymentRetrySettings.TimeBetweenRetries = value;
                NotifyOfPropertyChange(() => TimeBetweenRetries);
            }
        }

        public DeploymentRetrySettings DeploymentRetrySettings { get; set; }

        #endregion

        public bool Overwrite { get; set; }

		#endregion

        /// <summary>
        /// Opens the view modally, with no taskbar entry, using the application's DialogWindowStyle
        /// resource. That resource must exist, or FindResource throws.
        /// </summary>
        public bool? ShowDialog()
        {
            var settings = new Dictionary<string, object>();
            settings.Add("ShowInTaskbar", false);
            settings.Add("Style", Application.Current.FindResource("DialogWindowStyle"));
            bool? result = this._windowManager.ShowDialog(this, null, settings);

            // A false or null result, as from cancelling, leaves DeploymentSchedule untouched.
            if (result == true && this.DeploymentScheduleOptionsViewModel != null)
            {
                this.DeploymentSchedule.DeploymentScheduleMethod = this.DeploymentScheduleOptionsViewModel.DeploymentScheduleMethod;

                if (this.DeploymentSchedule.DeploymentScheduleMethod != DeploymentScheduleMethod.Manual)
                {
                    // Start time, week interval, months and the last-day flag are copied for every
                    // non-manual method, whichever of them apply.
                    this.DeploymentSchedule.Schedule.StartTime = this.DeploymentScheduleOptionsViewModel.StartTime;
                    this.DeploymentSchedule.Schedule.WeeksInterval = this.DeploymentScheduleOptionsViewModel.WeeksInterval;
                    this.DeploymentSchedule.Schedule.MonthsOfYear = this.DeploymentScheduleOptionsViewModel.MonthsOfYear;
                    this.DeploymentSchedule.Schedule.RunOnLastDayOfMonth = this.DeploymentScheduleOptionsViewModel.RunOnLastDayOfMonth;

                    // Day fields are copied only for the methods that use them: Weekly takes days
                    // of week, Monthly takes days of month, and MonthlyDayOfWeek takes both weeks
                    // of month and days of week. OneTime and other methods copy none, so earlier
                    // values stay.
                    switch (this.DeploymentSchedule.DeploymentScheduleMethod)
                    {
                        case DeploymentScheduleMethod.Weekly: this.DeploymentSchedule.Schedule.DaysOfWeek = (DaysOfTheWeek)this.DeploymentScheduleOptionsViewModel.DaysOfWeek;
                            break;
                        case DeploymentScheduleMethod.Monthly: this.DeploymentSchedule.Schedule.DaysOfMonth = this.DeploymentScheduleOptionsViewModel.DaysOfMonth;
                            break;
                        case DeploymentScheduleMethod.MonthlyDayOfWeek:
                            this.DeploymentSchedule.Schedule.WeeksOfMonth = this.DeploymentScheduleOptionsViewModel.WeeksOfMonth;
                            this.DeploymentSchedule.Schedule.DaysOfWeek = (DaysOfTheWeek)this.DeploymentScheduleOptionsViewModel.DaysOfWeek;
                            break;
                    }
                }
            }

            return result;
        }

		#region Public Methods

        /// <summary>
        /// Starts the file dialog in the folder of the current source path when one is set. The
        /// chosen file is stored into SourcePath, which notifies the view.
        /// </summary>
        public void SelectIntegrationFile(object scanFolder)
        {
            var integrationFileDialog = IoC.Get<IntegrationFileDialog>();

            if (!string.IsNullOrWhiteSpace(this.SourcePath))
            {
                integrationFileDialog.InitialDirectory = Path.GetDirectory(this.SourcePath);
            }

            integrationFileDialog.Open(selectedFile =>
            {
                this.SourcePath = selectedFile;
            });
        }

        public FileSystem FileSystem
        {
            get
            {
                // A new FileTarget is built on each read, so the result follows the current
                // SourcePath.
                return new FileTarget { Path = this.SourcePath }.FileSystem;
            }
        }
        /// <summary>
        /// Add a target server to the DeploymentTargets
        /// </summary>
        public void AddTargetServer()
        {
            AddTargetServerViewModel addTargetServerViewModel = new AddTargetServerViewModel(true);
            bool? result = addTargetServerViewModel.ShowDialog();
            if (result == true)
            {
                if (!string.IsNullOrWhiteSpace(addTargetServerViewModel.TargetServer))
                {
                    // Duplicates are found case-insensitively, so entering SERVER1 when server1 is
                    // listed shows the exists notification instead of adding it.
                    if (this.TargetServers.Where(name => string.Compare(name, addTargetServerViewModel.TargetServer, true) == 0).Count() == 0)
                    {
                        this.TargetServers.Add(addTargetServerViewModel.TargetServer);
                        NotifyOfPropertyChange(() => this.TargetServers);
                    }
                    else
                    {
                        this._notification.Notify(Resources.Deployment_TargerServer_Exists, string.Empty,
                            NotificationResultOption.OK, NotificationImage.Error, NotificationResult.OK);
                    }
                }
            }

        }

        /// <summary>
        /// The argument is converted to text and the first exactly matching entry is removed. This
        /// comparison is case-sensitive, and an unknown name changes nothing.
        /// </summary>
        public void RemoveTargetServer(object serverName)
        {
            this.TargetServers.Remove(Convert.ToString(serverName));
            this.NotifyOfPropertyChange(() => this.TargetServers);
        }
       
		#endregion

        #region Implementation of IHelpIndexProvider

        /// <summary>
        /// Gets the index of the help topic to be displayed.
        /// </summary>
        /// <value>The index of the help topic to be displayed.</value>
        public virtual string HelpIndex
        {
            get 
            {
                // The mode is read from the title set by the constructor: the first and third
                // constructors give the new-deployment topic, and the edit constructor gives the
                // edit topic.
                if (this.DisplayName == Resources.Deployment_NewDeployment)
                {
                    return "Deploy_NewDeploymentDialog.htm";
                }
                else
                {
                    return "Deploy_EditDeploymentDialog.htm";
                }
            }
        }

        /// <summary>
        /// Displays the help topic identified by <see cref="HelpIndex"/>.
        /// </summary>
        public virtual void DoHelp()
        {
            // The help file path is resolved from HelpPath through HelpUtility, and HelpIndex
            // selects the topic within it.
            System.Windows.Forms.Help.ShowHelp(null, HelpUtility.GetLocalizedHelpFilePath(this.HelpPath), HelpIndex);
        }

        public string HelpPath { get; set; }

        #endregion
    }
}
