using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Timers;
using System.Windows;
using Caliburn.Micro;
using DevExpress.Xpf.Editors.Settings;
using Ninject;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.Properties;
using Seagull.IntegrationUI.Management.ServiceProxy;
using Seagull.IntegrationUI.Management.Utilities;
using Seagull.IntegrationUI.Management.Views.Deployment;
using Seagull.IntegrationUI.Management.ViewModels.Messages;
using Seagull.IntegrationUI.Messaging;
using Seagull.Performance.CounterDataSets;
using Seagull.Wpf;

namespace Seagull.IntegrationUI.Management.ViewModels
{
    /// <summary>
    /// IntegrationViewModel.
    /// </summary>
    /// <design_notes>
    /// If the manager is collapsed, and has the root node selected, deleting the manager will cause an exception to be
    /// thrown because the manager no longer exists. Check ShowNavigationButton to see if navigation is possible.
    /// </design_notes>
    public class IntegrationViewModel : Screen
    {
        #region Fields
        /// <summary>
        /// The refresh timer raises Elapsed on a thread-pool thread, so the counters and the chart
        /// data set are written off the UI thread.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private Timer _updateEventsDataSetTimer;
        private CounterDataSet _eventsCounterDataSet;
        private int _eventsCountPrev;
        private bool _eventsCountPrevSet;
        private AppSource _appSource;
        private bool _showErrorMessagesDialog;
        private Models.Integration _integration;
        private static Log _log = new Log();
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the IntegrationViewModel class.
        /// </summary>
        /// <param name="appSource"></param>
        /// <param name="integration"></param>
        [Inject]
        public IntegrationViewModel(AppSource appSource, Models.Integration integration)
        {
            // AppSource decides whether Start and Stop check the administer permission: only
            // AdminConsole callers are checked.
            _appSource = appSource;
            _eventAggregator = IoC.Get<IEventAggregator>();
            // A null integration is replaced with an empty one so the proxied getters below never
            // dereference null.
            Integration = integration == null ? new Models.Integration() : integration;
            // Each view model gets its own data set under a fresh GUID name, so two views of the
            // same integration keep separate charts.
            _eventsCounterDataSet = CounterDataSetManager.CreateNewCounterDataSet(Guid.NewGuid().ToString());
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets a value indicating whether CanStart.
        /// </summary>
        public bool CanStart
        {
            get { return Integration.CanStart; }
        }

        /// <summary>
        /// Gets a value indicating whether CanStop.
        /// </summary>
        public bool CanStop
        {
            get { return Integration.CanStop; }
        }

        /// <summary>
        /// True only when the integration has a non-empty last error message; a null message counts
        /// as none.
        /// </summary>
        public bool ShowErrorMessageToolTip
        {
            get
            {
                if (!string.IsNullOrEmpty(Integration.LastErrorMessage))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same test as ShowErrorMessageToolTip, expressed as a Visibility; both are re-raised
        /// together when LastErrorMessage changes.
        /// </summary>
        public Visibility ShowLastErrorMessage
        {
            get
            {
                if (!string.IsNullOrEmpty(Integration.LastErrorMessage))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        #endregion

        #region Proxied Integration Properties

        /// <summary>
        /// Gets or sets the integration.
        /// </summary>
        public Models.Integration Integration
        {
            get { return _integration; }

            set
            {
                if (_integration != null
                    && _integration != null)
                {
                    // Stop listening to events from the current task
                    _integration.PropertyChanged -= Integration_PropertyChanged;
                }
                // The handler is detached from the old integration first so a replaced integration
                // no longer pushes notifications through this view model.
                _integration = value;
                if (_integration != null)
                {
                    // Listen to events from the current task
                    _integration.PropertyChanged += Integration_PropertyChanged;
                }

                // Signal a change in the properties for this class
                NotifyOfPropertyChange(string.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the integration status.
        /// </summary>
        public IntegrationActionStatus Status
        {
            get { return Integration.Status; }
        }

        /// <summary>
        /// Gets or sets the integration status description.
        /// </summary>
        public string StatusString
        {
            get { return Integration.StatusString; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get { return Integration.Name; }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get { return Integration.Description; }
        }

        /// <summary>
        /// Gets or sets the last error message.
        /// </summary>
        public string LastErrorMessage
        {
            get { return Integration.LastErrorMessage; }
        }

        /// <summary>
        /// Gets or sets the error count.
        /// </summary>
        public int ErrorCountSinceStart
        {
            get { return Integration.ErrorCountSinceStart; }
        }

        /// <summary>
        /// Gets or sets the event count.
        /// </summary>
        public int EventCountSinceStart
        {
            get { return Integration.EventCountSinceStart; }
        }

        /// <summary>
        /// Gets or sets the last run time.
        /// </summary>
        public string LastRunTime
        {
            get { return Integration.LastRunTime; }
        }

        /// <summary>
        /// Gets or sets the last executed event time.
        /// </summary>
        public string LastExecutedEventTime
        {
            get { return Integration.LastExecutedEventTime; }
        }

        /// <summary>
        /// Gets or sets the run time.
        /// </summary>
        public TimeSpan RunTime
        {
            get { return Integration.RunTime; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ShowErrorMessagesDialog.
        /// </summary>
        public bool ShowErrorMessagesDialog
        {
            get
            {
                return _showErrorMessagesDialog;
            }

            // Setting true opens a modal dialog and then resets the flag to false, so the binding
            // works as a one-shot trigger and can fire again.
            set
            {
                _showErrorMessagesDialog = value;
                NotifyOfPropertyChange(() => ShowErrorMessagesDialog);

                // Perform any action desired with the value
                if (_showErrorMessagesDialog)
                {
                    ErrorMessagesViewModel dialog = new ErrorMessagesViewModel();
                    dialog.Name = this.Integration.Name;
                    dialog.LastErrorMessage = this.LastErrorMessage;

                    dialog.ShowDialog();
                    _showErrorMessagesDialog = false;
                    NotifyOfPropertyChange(() => ShowErrorMessagesDialog);
                }
            }
        }

        /// <summary>
        /// Gets the type name.
        /// </summary>
        public string TypeName
        {
            get { return Integration.TypeName; }
        }

        /// <summary>
        /// Gets or sets the events data set.
        /// </summary>
        public List<CounterRecord> EventsDataSet
        {
            get
            {
                if (_eventsCounterDataSet != null)
                {
                    return new List<CounterRecord>(_eventsCounterDataSet.GetAllRecords());
                }
                return null;
            }
        }

        /// <summary>
        ///  Gets number of messages sent per second.
        /// </summary>
        public int EventsPerSecond { get; set; }

        public IntegrationActionStatusColor StatusColor
        {
            get { return Integration.StatusColor; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The start.
        /// </summary>
        public void Start()
        {
            // Check perms
            if (_appSource == AppSource.AdminConsole && !Utility.HasPermissionToAdministerIntegrations())
            {
                return;
            }

            // Show busy cursor
            BusyCursor.Wait();

            // Start the integration
            Integration.Start();

            // Restart the interval timer
            if (_updateEventsDataSetTimer != null && !_updateEventsDataSetTimer.Enabled)
            {
                // Clearing the flag makes the next EventCountSinceStart change set the baseline,
                // so the first sample after a restart does not count every event since start.
                _eventsCountPrevSet = false;
                _updateEventsDataSetTimer.Start();
            }

            // Force the parent collection to update its ActionGroups
            this._eventAggregator.Publish(new NotifyParentCollectionPropertyChangeMessage(PropertyUtility.GetPropertyName(() => CanStart)));
        }

        /// <summary>
        /// The stop.
        /// </summary>
        public void Stop()
        {
            // Check perms
            if (_appSource == AppSource.AdminConsole && !Utility.HasPermissionToAdministerIntegrations())
            {
                return;
            }

            // Show busy cursor
            BusyCursor.Wait();

            // Stop the integration
            Integration.Stop();

            // Stop the interval timer
            if (_updateEventsDataSetTimer != null && _updateEventsDataSetTimer.Enabled)
            {
                _updateEventsDataSetTimer.Stop();
            }

            // Force the parent collection to update its ActionGroups
            this._eventAggregator.Publish(new NotifyParentCollectionPropertyChangeMessage(PropertyUtility.GetPropertyName(() => CanStop)));
        }

        /// <summary>
        /// Does nothing when the aggregator is absent; otherwise asks listeners to select this
        /// integration.
        /// </summary>
        public void ShowIntegration()
        {
            if (_eventAggregator != null)
            {
                _eventAggregator.Publish(new SelectIntegrationMessage(Integration));
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Update events data.
        /// </summary>
        public void UpdateEventsDataTimer_Elapsed(object sender, ElapsedEventArgs args)
        {
            // Update chart with real data
            this.EventsPerSecond = EventCountSinceStart - _eventsCountPrev;
            // Example: 120 events at the previous tick and 135 now give a rate of 15 for this
            // one-second sample.
            _eventsCounterDataSet.AddRecord(EventsPerSecond);

            // Save number of events so the next time this function is called we can
            // calculate number of events since last call
            _eventsCountPrev = EventCountSinceStart;

            NotifyOfPropertyChange(() => EventsDataSet);
            NotifyOfPropertyChange(() => EventsPerSecond);
        }

        /// <summary>
        /// Create timer that updates the chart data.
        /// </summary>
        public void CreateTimer()
        {
            // Create timer
            _updateEventsDataSetTimer = new Timer(1000);
            // One tick per 1000 ms, so the difference between ticks reads as events per second.
            if (_updateEventsDataSetTimer != null)
            {
                // Add event handler
                _updateEventsDataSetTimer.Elapsed += this.UpdateEventsDataTimer_Elapsed;

                // Start the timer
                _updateEventsDataSetTimer.Start();
            }
        }

        /// <summary>
        /// After Dispose the timer field still holds the object, so Start can reach a disposed
        /// timer if called again.
        /// </summary>
        public void DisposeTimer()
        {
            // Cleanup timer

            if (_updateEventsDataSetTimer != null)
            {
                _updateEventsDataSetTimer.Stop();
                _updateEventsDataSetTimer.Dispose();
            }
        }

        public bool ShowNavigationButton { get; set; }
        #endregion

        /// <summary>
        /// Forwards every integration change as the same-named property on this view model, which
        /// works because the proxied properties share their names.
        /// </summary>
        private void Integration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Handle notification by forcing the parent collection to update ActionGroups.
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => CanStop)
                || e.PropertyName == PropertyUtility.GetPropertyName(() => CanStart))
            {
                this._eventAggregator.Publish(new NotifyParentCollectionPropertyChangeMessage(e.PropertyName));
            }

            if (e.PropertyName == PropertyUtility.GetPropertyName(() => LastErrorMessage))
            {
                NotifyOfPropertyChange(() => ShowLastErrorMessage);
                NotifyOfPropertyChange(() => ShowErrorMessageToolTip);
            }

            // Only the first count change after a start sets the baseline; later changes are left
            // for the timer to diff.
            if (e.PropertyName == PropertyUtility.GetPropertyName(() => this.EventCountSinceStart)
                && this._eventsCountPrevSet == false)
            {
                _eventsCountPrev = EventCountSinceStart;
                _eventsCountPrevSet = true;
            }

            NotifyOfPropertyChange(e.PropertyName);
        }
    }
}
