/*
 * Dialog view model that creates, duplicates or edits a deployment plan holding one integration
 * deployment, and saves it through a deployment service client. One constructor starts a blank
 * plan that runs immediately, with the local host as its target. The other copies an existing
 * plan's first deployment into the screen's properties, schedule options and retry settings.
 * ShowDialog supplies a unique name when none is set and opens the window. AddDeploymentPlan then
 * copies the schedule options back, checks the name, builds the settings and calls add or update
 * according to DeploymentPlanType. The retry properties read and write straight through
 * DeploymentRetrySettings, so that object must exist before they are used.
 */
namespace Seagull.IntegrationUI.Management.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using Caliburn.Micro;
    using Ninject;
    using Seagull.IntegrationUI.Management.Utilities;
    using Seagull.IntegrationUI.Management.ViewModels.Interfaces;
    using Seagull.Repository;
    using Seagull.Repository.FileTargets;
    using Seagull.Services.Deployment;

    public class AddDeploymentPlanViewModel : Screen, IHelpIndexProvider
    {
        #region fields

        private readonly IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly Wpf.Mvvm.Services.INotification _notification;
        /// <summary>
        /// Used only for Edit and Duplicate saves. A new plan leaves it at 0, and it is never
        /// copied onto the plan.
        /// </summary>
        private int _positionID;
        /// <summary>
        /// Built from the current user name and the process's session ID, e.g. session 2 gives
        /// "Desktop-&lt;user&gt;-2".
        /// </summary>
        private string _desktopInstanceName = String.Format("Desktop-{0}-{1}",
                                                            Environment.UserName,
                                                            Process.GetCurrentProcess().SessionId);
        private string _integrationFileDialogFilter = Properties.Resources.Deployment_XmlExtensionForPlans;
        private string _sourcePath = string.Empty;
        /// <summary>
        /// Starts empty. The parameterless constructor adds the local host, and the copying
        /// constructor adds the source plan's servers.
        /// </summary>
        private ObservableCollection<string> _targetServers = new ObservableCollection<string>();

        #endregion

        #region constructor

        [Inject]
        public AddDeploymentPlanViewModel()
        {
            // This is the dialog title. HelpIndex compares it against this same resource to choose
            // the help page.
            DisplayName = Properties.Resources.Deployment_NewDeploymentPlan;
            DeploymentPlanType = DeploymentPlanType.New;
            _windowManager = IoC.Get<IWindowManager>();
            _eventAggregator = IoC.Get<IEventAggregator>();
            _notification = IoC.Get<Wpf.Mvvm.Services.INotification>();
            // A new plan defaults to running immediately, so AddDeploymentPlan copies no schedule
            // details until the user picks another method.
            DeploymentScheduleOptionsViewModel = new DeploymentScheduleOptionsViewModel();
            DeploymentScheduleOptionsViewModel.DeploymentScheduleMethod = DeploymentScheduleMethod.Immediately;
            // Both objects are created here, so AddDeploymentPlan and the retry properties have
            // something to write into.
            DeploymentSchedule = new DeploymentSchedule();
            DeploymentRetrySettings = new DeploymentRetrySettings();
            TargetServers.Add(System.Net.Dns.GetHostName());
        }

        /// <summary>
        /// Copying constructor. Edit keeps the source GUID and position. Duplicate shows the
        /// new-plan title, does not copy the GUID and takes the next position, e.g. a source at
        /// position 3 gives 4. Any other plan type sets neither the title nor the position here.
        /// </summary>
        [Inject]
        public AddDeploymentPlanViewModel(Models.DeploymentPlan plan, DeploymentPlanType planType)
        {
            DeploymentPlanType = planType;
            _windowManager = IoC.Get<IWindowManager>();
            _eventAggregator = IoC.Get<IEventAggregator>();
            _notification = IoC.Get<Wpf.Mvvm.Services.INotification>();

            if (DeploymentPlanType == DeploymentPlanType.Edit)
            {
                DisplayName = Properties.Resources.Deployment_EditDeploymentPlan;
                GUID = plan.GUID;
                _positionID = plan.PositionID;
            }
            else if (DeploymentPlanType == DeploymentPlanType.Duplicate)
            {
                DisplayName = Properties.Resources.Deployment_NewDeploymentPlan;
                _positionID = plan.PositionID + 1;
            }

            Name = plan.FriendlyName;
            DeploymentName = plan.DeploymentName;
            // Only a plan with exactly one deployment is loaded into the fields. Otherwise only
            // the names are copied: the schedule options, schedule and retry objects stay null,
            // the source path stays empty and the server list stays empty.
            if (plan.Deployments != null && plan.Deployments.Count == 1)
            {
                var IntegrationDeploymentPlan = plan.Deployments[0];
                SourcePath = IntegrationDeploymentPlan.SourcePath;
                Overwrite = IntegrationDeploymentPlan.Overwrite;

                foreach (string server in IntegrationDeploymentPlan.TargetServers)
                {
                    TargetServers.Add(server);
                }

                DeploymentScheduleOptionsViewModel = new DeploymentScheduleOptionsViewModel();
                DeploymentSchedule = new DeploymentSchedule();
                if (IntegrationDeploymentPlan.DeploymentSchedule != null)
                {
                    // The stored method is always copied. The detail fields below are read only
                    // for methods other than Immediately.
                    DeploymentScheduleOptionsViewModel.DeploymentScheduleMethod = IntegrationDeploymentPlan.DeploymentSchedule.DeploymentScheduleMethod;
                    if (IntegrationDeploymentPlan.DeploymentSchedule.DeploymentScheduleMethod !=
                        DeploymentScheduleMethod.Immediately)
                    {
                        if (IntegrationDeploymentPlan.DeploymentSchedule.DeploymentScheduleMethod ==
                            DeploymentScheduleMethod.OnceOnly)
                        {
                            // OnceOnly keeps the stored start date and time in full.
                            DeploymentScheduleOptionsViewModel.StartTime =
                                IntegrationDeploymentPlan.DeploymentSchedule.Schedule.StartTime;
                        }
                        else
                        {
                            // Recurring schedules keep the date the options view model already
                            // holds and take only the hour, minute and second of the stored start.
                            // For example, a stored start at 08:30:15.250 becomes that date at
                            // 08:30:15, and the milliseconds are dropped.
                            var TimePart = new TimeSpan(IntegrationDeploymentPlan.DeploymentSchedule.Schedule.StartTime.Hour, IntegrationDeploymentPlan.DeploymentSchedule.Schedule.StartTime.Minute, IntegrationDeploymentPlan.DeploymentSchedule.Schedule.StartTime.Second);
                            DeploymentScheduleOptionsViewModel.StartTime =
                                DeploymentScheduleOptionsViewModel.StartTime.Date + TimePart;
                        }
                        DeploymentScheduleOptionsViewModel.WeeksInterval =
                                IntegrationDeploymentPlan.DeploymentSchedule.Schedule.WeeksInterval;
                        // Only the first stored day of month is shown, cast to MonthDays by its
                        // numeric value.
                        DeploymentScheduleOptionsViewModel.DayOfMonth = (MonthDays)IntegrationDeploymentPlan.DeploymentSchedule.Schedule.DaysOfMonth[0];
                        // The cast keeps the numeric flag value, so the stored day flags and
                        // WeekDays must use the same bits. AddDeploymentPlan casts back the same
                        // way.
                        DeploymentScheduleOptionsViewModel.DaysOfWeek =
                                (DevExpress.XtraScheduler.WeekDays)IntegrationDeploymentPlan.DeploymentSchedule.Schedule.DaysOfWeek;
                        DeploymentScheduleOptionsViewModel.MonthsOfYear =
                                IntegrationDeploymentPlan.DeploymentSchedule.Schedule.MonthsOfYear;
                        DeploymentScheduleOptionsViewModel.WeeksOfMonth =
                                IntegrationDeploymentPlan.DeploymentSchedule.Schedule.WeeksOfMonth;
                        DeploymentScheduleOptionsViewModel.RunOnLastDayOfMonth =
                                IntegrationDeploymentPlan.DeploymentSchedule.Schedule.RunOnLastDayOfMonth;
                    }
                }

                // Assigned before the four retry properties below, because their setters write
                // into this object and need it to exist.
                DeploymentRetrySettings = new DeploymentRetrySettings();
                if (IntegrationDeploymentPlan.DeploymentRetrySettings != null)
                {
                    // Each of these setters also raises its own property change.
                    RetryDeployment = IntegrationDeploymentPlan.DeploymentRetrySettings.RetryDeployment;
                    RetryWhenServiceStarts = IntegrationDeploymentPlan.DeploymentRetrySettings.RetryWhenServiceStarts;
                    DeploymentRetries = IntegrationDeploymentPlan.DeploymentRetrySettings.DeploymentRetries;
                    TimeBetweenRetries = IntegrationDeploymentPlan.DeploymentRetrySettings.TimeBetweenRetries;
                }
            }
        }

        #endregion 

        #region properties 

        /// <summary>
        /// Gets and sets the GUID.
        /// </summary>
        public Guid GUID { get; set;}

        /// <summary>
        /// Gets and sets the name.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Gets and sets the DeploymentName.
        /// </summary>
        public String DeploymentName { get; set; }

        /// <summary>
        /// Gets and sets the DeploymentPlanType.
        /// </summary>
        public DeploymentPlanType DeploymentPlanType { get; set; }

        /// <summary>
        /// Gets and sets the DeploymentScheduleOptionsViewModel.
        /// </summary>
        public DeploymentScheduleOptionsViewModel DeploymentScheduleOptionsViewModel { get; set; }

        /// <summary>
        /// Gets and sets the SourcePath.
        /// </summary>
        public String SourcePath
        {
            get { return _sourcePath; }
            set 
            { 
                _sourcePath = value;
                NotifyOfPropertyChange(() => SourcePath);
            }
        }

        /// <summary>
        /// Gets and sets the DeploymentSchedule.
        /// </summary>
        public DeploymentSchedule DeploymentSchedule { get; set; }

        /// <summary>
        /// Gets or sets ServiceIntegrationFile.
        /// </summary>
        public Services.Integration.Management.IntegrationFile ServiceIntegrationFile { get; set; }

        /// <summary>
        /// Gets or sets whether the Integration should be retried when it fails.
        /// </summary>
        public bool RetryDeployment
        {
            get { return DeploymentRetrySettings.RetryDeployment; }
            set
            {
                DeploymentRetrySettings.RetryDeployment = value;
                NotifyOfPropertyChange(() => RetryDeployment);
            }
        }

        /// <summary>
        /// Gets or sets whether the Integration should be retried when the Integration Service starts.
        /// </summary>
        public bool RetryWhenServiceStarts
        {
            get { return DeploymentRetrySettings.RetryWhenServiceStarts; }
            set
            {
                DeploymentRetrySettings.RetryWhenServiceStarts = value;
                NotifyOfPropertyChange(() => RetryWhenServiceStarts);
            }
        }

        /// <summary>
        /// Gets or sets how many times the Integration should attempt to run.
        /// </summary>
        public int DeploymentRetries
        {
            get { return DeploymentRetrySettings.DeploymentRetries; }
            set
            {
                DeploymentRetrySettings.DeploymentRetries = value;
                NotifyOfPropertyChange(() => DeploymentRetries);
            }
        }

        /// <summary>
        /// Gets or sets the time to wait between attempts.
        /// </summary>
        public int TimeBetweenRetries
        {
            get { return DeploymentRetrySettings.TimeBetweenRetries; }
            set
            {
                DeploymentRetrySettings.TimeBetweenRetries = value;
                NotifyOfPropertyChange(() => TimeBetweenRetries);
            }
        }

        /// <summary>
        /// Gets or sets the retry settings.
        /// </summary>
        public DeploymentRetrySettings DeploymentRetrySettings { get; set; }

        /// <summary>
        /// Gets and sets the target server of the matching settings.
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

        /// <summary>
        /// Whether to overwrite existing files during deployment.
        /// </summary>
        public bool Overwrite { get; set; }

        #endregion 

        #region methods 

        /// <summary>
        /// Evaluates user input when OKb is pressed by the user, creating a new deploymentPlan element with the new information.
        /// </summary>
        public bool? AddDeploymentPlan()
        {
            // Returns true once the plan has been handed to the client. Returns false after the
            // invalid-name notice, or after any exception, which is shown to the user rather than
            // rethrown. It never returns null despite the bool? type.
            try
            {
                // The options view model is null when, for example, a copied plan did not have
                // exactly one deployment. In that case the schedule is passed on without changes.
                if (DeploymentScheduleOptionsViewModel != null)
                {
                    DeploymentSchedule.DeploymentScheduleMethod = DeploymentScheduleOptionsViewModel.DeploymentScheduleMethod;
                    if (DeploymentSchedule.DeploymentScheduleMethod != DeploymentScheduleMethod.Immediately)
                    {
                        // These four fields are copied for every non-immediate method. The switch
                        // below adds the fields specific to Daily, Monthly and MonthlyDay, and any
                        // other method gets no extra fields.
                        DeploymentSchedule.Schedule.StartTime = DeploymentScheduleOptionsViewModel.StartTime;
                        DeploymentSchedule.Schedule.WeeksInterval = DeploymentScheduleOptionsViewModel.WeeksInterval;                    
                        DeploymentSchedule.Schedule.MonthsOfYear = DeploymentScheduleOptionsViewModel.MonthsOfYear;                      
                        DeploymentSchedule.Schedule.RunOnLastDayOfMonth = DeploymentScheduleOptionsViewModel.RunOnLastDayOfMonth;
                        switch (DeploymentSchedule.DeploymentScheduleMethod)
                        {
                            case DeploymentScheduleMethod.Daily:
                            {
                                // Casts the WeekDays flags back to DaysOfTheWeek by numeric value.
                                DeploymentSchedule.Schedule.DaysOfWeek = (DaysOfTheWeek)DeploymentScheduleOptionsViewModel.DaysOfWeek;
                                break;
                            }
                            case DeploymentScheduleMethod.Monthly:
                            {
                                // Copies the DaysOfMonth collection from the options, whereas the
                                // copying constructor loaded only DayOfMonth from the first stored
                                // entry.
                                DeploymentSchedule.Schedule.DaysOfMonth = DeploymentScheduleOptionsViewModel.DaysOfMonth;
                                break;
                            }
                            case DeploymentScheduleMethod.MonthlyDay:
                            {
                                DeploymentSchedule.Schedule.WeeksOfMonth = DeploymentScheduleOptionsViewModel.WeeksOfMonth;
                                DeploymentSchedule.Schedule.DaysOfWeek = (DaysOfTheWeek)DeploymentScheduleOptionsViewModel.DaysOfWeek;
                                break;
                            }
                        }
                    }
                }

                Models.DeploymentPlan planItem = new Models.DeploymentPlan();

                //  删掉不合法的字符
                string fileName = Utilities.FileHelper.EscapeFilenameChars(Name);
                // The user sees the raw Name in the message, and false is returned before anything
                // is sent to the service.
                if (string.IsNullOrEmpty(fileName))
                {
                    //  不允许作为整个文件名的字符或空白时
                    string message = string.Format(Properties.Resources.Deployment_PlanName_Invalid, Name);
                    _notification.Notify(message, Properties.Resources.MessageHeader, Wpf.Mvvm.Services.NotificationResultOption.Ok,
                                          Wpf.Mvvm.Services.NotificationImage.Error, Wpf.Mvvm.Services.NotificationResult.Ok);
                    return false;
                }
                // The escaped name becomes the plan's Name, while settings.DeploymentPlanName
                // below keeps the raw text as typed.
                planItem.Name = fileName;

                planItem.DeploymentName = DeploymentName;
                if (DeploymentPlanType == DeploymentPlanType.Edit)
                {
                    // Only Edit carries the loaded GUID onto the plan. New and Duplicate leave the
                    // GUID as Models.DeploymentPlan starts it.
                    planItem.GUID = GUID;
                }
                if (DeploymentPlanType == DeploymentPlanType.Edit ||
                    DeploymentPlanType == DeploymentPlanType.Duplicate)
                {
                    // A new plan keeps whatever position Models.DeploymentPlan starts with.
                    planItem.PositionID = _positionID;
                }

                var settings = new IntegrationDeploymentSettings();
                settings.Name = planItem.DeploymentName;
                settings.SourcePath = SourcePath;
                // Copies the current server names into the settings' own list.
                settings.TargetServers.AddRange(TargetServers.ToList());
                settings.IsTest = false;
                settings.DeploymentSchedule = DeploymentSchedule;
                // Stamped with the local time at the moment of saving.
                settings.DeploymentTimestamp = DateTime.Now;
                settings.DeploymentRetrySettings = DeploymentRetrySettings;
                settings.DeploymentPlanName = Name;
                settings.Overwrite = Overwrite;

                // Runs after every settings field is filled and before the settings are added to
                // the plan. If it throws, the service call is skipped and the failure message is
                // shown.
                Utilities.Utility.GetIntegrationFileXMLContent(settings.SourcePath, settings);

                planItem.Deployments.Add(settings);

                // New adds with false as the second argument, Duplicate adds with true, and Edit
                // updates. Any other plan type builds the plan but sends nothing, and the method
                // still returns true.
                Models.IntegrationDeploymentServiceClient client = new Models.IntegrationDeploymentServiceClient();
                if (DeploymentPlanType == DeploymentPlanType.New)
                {
                    client.AddDeploymentPlan(planItem, false);
                }
                else if (DeploymentPlanType == DeploymentPlanType.Duplicate)
                {
                    client.AddDeploymentPlan(planItem, true);
                }
                else if (DeploymentPlanType == DeploymentPlanType.Edit)
                {
                    client.UpdateDeploymentPlan(planItem);
                }
            }
            catch (Exception ex)
            {
                string message = String.Empty;
                // New plans get the add-failed text, while Edit and Duplicate both get the
                // update-failed text. Both messages are filled with Name and the exception
                // message.
                if (DeploymentPlanType == DeploymentPlanType.New)
                {
                    message = String.Format(Properties.Resources.Deployment_AddDeploymentPlan_Failed,
                                                Name, ex.Message);
                }
                else
                {
                    message = String.Format(Properties.Resources.Deployment_UpdateDeploymentPlan_Failed,
                                                Name, ex.Message);
                }
                _notification.Notify(message, Properties.Resources.MessageHeader,
                                     Wpf.Mvvm.Services.NotificationResultOption.Ok,
                                     Wpf.Mvvm.Services.NotificationImage.Error,
                                     Wpf.Mvvm.Services.NotificationResult.Ok);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows this DeploymentPlan as a dialog box.
        /// </summary>
        public bool? ShowDialog()
        {
            // Window settings passed to the window manager: keep the dialog out of the taskbar and
            // apply the application's DialogWindowStyle resource. FindResource throws if that key
            // is missing.
            IDictionary<string, object> settings = new Dictionary<string, object>();
            settings.Add("ShowInTaskbar", false);
            settings.Add("Style", System.Windows.Application.Current.FindResource("DialogWindowStyle"));

            // Only a blank or whitespace name is replaced, so an edited or duplicated plan keeps
            // its copied name. The service is asked for a unique name with an empty base.
            if (String.IsNullOrWhiteSpace(Name))
            {
                Models.IntegrationDeploymentServiceClient client = new Models.IntegrationDeploymentServiceClient();
                Name = client.GetUniqueDeploymentPlanName("");
            }

            // Returns the window's dialog result. Saving is left to AddDeploymentPlan.
            return _windowManager.ShowDialog(this, null, settings);
        }

        /// <summary>
        /// Displays the user a dialog box to select the deploy Integration.
        /// </summary>
        public void SelectIntegrationFile(object scanFolder)
        {
            // The filter comes from resources and is applied only when it is not blank.
            var IntegrationFileDialog = IoC.Get<IntegrationFileDialog>();

            if (!String.IsNullOrWhiteSpace(_integrationFileDialogFilter))
            {
                IntegrationFileDialog.Filter = _integrationFileDialogFilter;
            }

            if (!String.IsNullOrWhiteSpace(SourcePath))
            {
                // Opens in the folder of the current source path when one is set.
                IntegrationFileDialog.InitialDirectory = Seagull.Repository.Path.GetDirectory(SourcePath);
            }

            // The callback assigns SourcePath, which raises its change notification.
            IntegrationFileDialog.Open((selectedFile) =>
                {
                    SourcePath = selectedFile;
                });
        }

        /// <summary>
        /// Gets the file system by using the source path.
        /// </summary>
        public FileSystem FileSystem
        {
            get
            {
                // A new FileTarget is built on every read, so the result always follows the
                // current SourcePath.
                var target = new FileTarget
                {
                    Path = SourcePath
                };

                return target.FileSystem;
            }
        }
        
        /// <summary>
        /// Shows a dialog that allows the user to add a target server.
        /// </summary>
        public void AddTargetServer()
        {
            var addTargetServerViewModel = new AddTargetServerViewModel(isIntegrationDeploymentDialog: true);
            bool? result = addTargetServerViewModel.ShowDialog();

            // Only an OK result with a non-blank server name is considered.
            if (result == true && !String.IsNullOrWhiteSpace(addTargetServerViewModel.TargetServer))
            {
                // The comparison ignores case, e.g. "SERVER1" is rejected when "server1" is
                // already listed. A rejected name produces a warning instead of being added.
                if (TargetServers.Where(name => String.Compare(name, addTargetServerViewModel.TargetServer, true) == 0).Count() == 0)
                {
                    TargetServers.Add(addTargetServerViewModel.TargetServer);
                    // Raises a change for the TargetServers property itself, in addition to the
                    // collection's own change events.
                    NotifyOfPropertyChange(() => TargetServers);
                }
                else
                {
                    _notification.Notify(Properties.Resources.Deployment_TargerServer_Exists, string.Empty,
                                            Wpf.Mvvm.Services.NotificationResultOption.Ok,
                                            Wpf.Mvvm.Services.NotificationImage.Exclamation,
                                            Wpf.Mvvm.Services.NotificationResult.Ok);
                }
            }
        }

        /// <summary>
        /// Removes the selected server from the view.
        /// </summary>
        /// <param name="serverName">The server name to be removed.</param>
        public void RemoveTargetServer(object serverName)
        {
            // Convert.ToString turns null into an empty string. Removal needs an exact,
            // case-sensitive match and leaves the list unchanged when nothing matches.
            TargetServers.Remove(Convert.ToString(serverName));
            NotifyOfPropertyChange(() => TargetServers);
        }

        #endregion

        #region IHelpIndexProvider

        public virtual string HelpIndex
        {
            get
            {
                // New and Duplicate both set the new-plan title, so they map to the new-plan help
                // page. Edit maps to the edit page.
                if (DisplayName == Properties.Resources.Deployment_NewDeploymentPlan)
                {
                    return "Deploy_NewPlanDialog.htm";
                }
                else
                {
                    return "Deploy_EditPlanDialog.htm";
                }
            }
        }

        public virtual void DoHelp()
        {
            // Opens the topic named by HelpIndex in the localized help file resolved from
            // HelpPath, with no parent control.
            System.Windows.Forms.Help.ShowHelp(null, Framework.Utility.HelpUtility.GetLocalizedHelpFilePath(HelpPath), HelpIndex);
        }

        public string HelpPath { get; set; }

        #endregion

        static Framework.Logging.Log _log = new Framework.Logging.Log();
    }
}
