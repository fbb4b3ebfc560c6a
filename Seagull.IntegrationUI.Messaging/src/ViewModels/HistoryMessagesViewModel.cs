/*
 * Shows logged integration messages from the log database in a grid through a lazily created
 * instant-feedback source, narrowed by the selected history filter item. Selecting a filter item
 * copies its file GUID, integration GUID and service instance name into the filter keys. Incoming
 * NewIntegrationMessage notifications never refresh the grid directly: Handle only sets a dirty
 * flag, and a one-second thread-pool timer clears the flag and queues a refresh on the UI thread.
 * ClearMessages checks a permission, asks the logging service to delete messages for the current
 * integration and service instance, and then refreshes.
 */
namespace Seagull.IntegrationUI.Messaging.ViewModels
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Windows.Threading;
    using Caliburn.Micro;
    using DevExpress.Data.Linq;
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Logging;
    using Seagull.IntegrationUI.Messaging.Models;
    using Seagull.IntegrationUI.Messaging.ViewModels.Messages;
    using Seagull.IntegrationUI.Messaging.Properties;
    using Seagull.Security;
    using Seagull.Services.Integration.Client.Logging;
    using Seagull.Wpf;
    using Seagull.Wpf.Mvvm.Services;

    public class HistoryMessagesViewModel : MessagesViewModel
    {
        /// <summary>
        /// Shared by every instance; used for errors raised while creating or refreshing the
        /// feedback source.
        /// </summary>
        private static readonly Log _log = new Log();
        private string _messageLogConnectionString;
        /// <summary>
        /// Taken with Monitor.TryEnter by the timer callback, so a tick that overlaps a running one
        /// skips its work instead of waiting.
        /// </summary>
        private readonly object _timerLock = new object();
        private Timer _refreshTimer;
        private Dispatcher _uiDispatcher;
        /// <summary>
        /// Set by Handle, cleared by the timer tick that queues a refresh and by OnDeactivate.
        /// </summary>
        private bool _messagesAreDirty = false;
        private MessageWatcher _messageWatcher;

        /// <summary>
        /// Created on the first read of MessagesItemsSource and reused after that.
        /// </summary>
        private LinqInstantFeedbackSource _messageDataModelAsync;
        private HistoryFilterItem _selectedHistoryFilterItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryMessagesViewModel"/> class.
        /// </summary>
        /// <param name="watcher">The watcher used to determine what messaging service instance to respond to.</param>
        public HistoryMessagesViewModel(MessageWatcher watcher)
            : base(watcher)
        {
            // Kept because ClearMessages builds its logging client from the watcher's server
            // address and port.
            _messageWatcher = watcher;
            _performHistoryFiltering = true;
            // Read once here; every query the feedback source builds later uses this same
            // connection string.
            _messageLogConnectionString = watcher.GetLogDatabaseConnectionString();

            // Create a new timer that calls the Timer_RefreshMessages method, using an initial wait of 1 second. The timer should be called at intervals of 1 second.
            this._refreshTimer = new Timer(Timer_RefreshMessages, null, 1000, 1000);

            this._uiDispatcher = Dispatcher.CurrentDispatcher;

            //// subscribe to all the messages of the integration service
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            // Registers this instance with the event aggregator, so published messages it handles,
            // such as NewIntegrationMessage, reach Handle.
            eventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Gets the actual collection of integration messages filtered by the selected integration component.
        /// </summary>
        /// <value>The collection of integration messages.</value>
        public LinqInstantFeedbackSource MessagesItemsSource
        {
            get
            {
                // If construction throws, the field is left null and the next read tries again, so
                // callers check for null before use.
                if (this._messageDataModelAsync == null)
                {
                    try
                    {
                        this._messageDataModelAsync = new LinqInstantFeedbackSource();
                        // Tells the source that the rows it fetches may be read from threads other
                        // than the one that loaded them.
                        this._messageDataModelAsync.AreSourceRowsThreadSafe = true;
                        // Runs whenever the source needs a query: each call opens a new
                        // DataContext with change tracking turned off and keys the rows on
                        // MessageID.
                        this._messageDataModelAsync.GetQueryable += delegate(object sender, GetQueryableEventArgs args) {
                            var dc = new System.Data.Linq.DataContext(this._messageLogConnectionString);
                            dc.ObjectTrackingEnabled = false;
                            args.QueryableSource = dc.GetTable(typeof(IntegrationMessage));
                            args.KeyExpression = "MessageID";
                        };
                    }
                    catch (Exception ex)
                    {
                        _log.Error("An error occurred trying to create the LINQ Instant Feedback Source for the history grid. Details: {0}", ex.FlattenMessage());
                        this._messageDataModelAsync = null;
                    }
                }

                return this._messageDataModelAsync;
            }
        }

        /// <summary>
        /// Gets or sets the selected history filter item.
        /// </summary>
        /// <value>The selected history filter item.</value>
        public HistoryFilterItem SelectedHistoryFilterItem
        {
            get
            {
                return this._selectedHistoryFilterItem;
            }

            set
            {
                // The previous item is deselected first, so only the current item keeps IsSelected
                // set.
                if (this._selectedHistoryFilterItem != null)
                {
                    this._selectedHistoryFilterItem.IsSelected = false;
                }

                this._selectedHistoryFilterItem = value;

                // A null selection resets all three keys: both GUIDs to Guid.Empty and the service
                // instance name to an empty string.
                if (value == null)
                {
                    this.IntegrationFileFilterKey = System.Guid.Empty;
                    this.IntegrationFilterKey = System.Guid.Empty;
                    this.ServiceInstanceNameFilterKey = string.Empty;
                }
                else
                {
                    this._selectedHistoryFilterItem.IsSelected = true;
                    this.IntegrationFileFilterKey = this._selectedHistoryFilterItem.IntegrationFileGUID;
                    this.IntegrationFilterKey = this._selectedHistoryFilterItem.IntegrationGUID;
                    this.ServiceInstanceNameFilterKey = this._selectedHistoryFilterItem.ServiceInstanceName;
                }

                base.NotifyOfPropertyChange(() => this.SelectedHistoryFilterItem);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has history filter items.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has history filter items; otherwise, <c>false</c>.
        /// </value>
        public bool HasHistoryFilterItems
        {
            get
            {
                if (this.HistoryFilterItems == null)
                {
                    return false;
                }

                // True when the list holds at least one top-level item.
                return this.HistoryFilterItems.Count() >= 1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has no history filter items.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has no history filter items; otherwise, <c>false</c>.
        /// </value>
        public bool HasNoHistoryFilterItems
        {
            get
            {
                return !this.HasHistoryFilterItems;
            }
        }

        /// <summary>
        /// Refresh messages.
        /// </summary>
        public void RefreshMessages()
        {
            // Reading the property creates the source if it is missing; the change notification is
            // raised even when the source could not be created.
            if (this.MessagesItemsSource != null)
            {
                this.MessagesItemsSource.Refresh();
            }

            base.NotifyOfPropertyChange(() => this.MessagesItemsSource);
        }

        /// <summary>
        /// Selects the integration.
        /// </summary>
        /// <param name="integrationGUID">The integration GUID.</param>
        public void SelectIntegration(Guid integrationGUID)
        {
            // Guid.Empty stands for no selection, so the first integration is picked instead.
            if (integrationGUID == Guid.Empty)
            {
                this.SelectFirstIntegration();
                return;
            }

            // FindItem matches only the item itself or one of its direct children, so deeper items
            // are not reached; when nothing matches, the selection is left unchanged.
            foreach (var item in this.HistoryFilterItems)
            {
                var selectedItem = item.FindItem(integrationGUID);
                if (selectedItem != null)
                {
                    this.SelectedHistoryFilterItem = selectedItem;
                    base.NotifyOfPropertyChange(() => this.HistoryFilterItems);
                    return;
                }
            }
        }

        /// <summary>
        /// Selects the first integration if any.
        /// </summary>
        public void SelectFirstIntegration()
        {
            // Picks the first child of the first top-level item that has any children; top-level
            // items without children are skipped, and a top-level item is never selected itself.
            foreach (var item in this.HistoryFilterItems)
            {
                var selectedItem = item.FindFirstIntegration();
                if (selectedItem != null)
                {
                    this.SelectedHistoryFilterItem = selectedItem;
                    base.NotifyOfPropertyChange(() => this.HistoryFilterItems);
                    return;
                }
            }
        }

        /// <summary>
        /// Marks the grid dirty for a message with no payload, or for one whose integration GUID
        /// and service instance name both match the filter keys. For example, with keys G1 and
        /// SvcA, a message for G1 on SvcB is ignored.
        /// </summary>
        public override void Handle(NewIntegrationMessage message)
        {
            if (message == null)
            {
                return;
            }

            if (message.Message == null)
            {
                this._messagesAreDirty = true;
                return;
            }

            if (message.Message.IntegrationGUID == (this.IntegrationFilterKey) && message.Message.ServiceInstanceName == this.ServiceInstanceNameFilterKey)
            {
                this._messagesAreDirty = true;
                return;
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Restores the selection from the current integration key; an empty key falls back to
            // the first integration.
            this.SelectIntegration(IntegrationFilterKey);
            base.NotifyOfPropertyChange(() => this.HasNoHistoryFilterItems);
            base.NotifyOfPropertyChange(() => this.HasHistoryFilterItems);
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Drops any pending refresh; a message handled after this can set the flag again.
            this._messagesAreDirty = false;
        }

        protected override int GetSeverityMessageLevelCount(IntegrationMessageSeverityLevel severityLevel, bool isEvent)
        {
            // Every severity level reports -1 for this view.
            return -1;
        }


        public override void ClearMessages()
        {
            try
            {
                // Without EventLogAdministration the user gets an error notification and the
                // method returns from inside the try, so nothing is deleted and the trailing
                // notifications are not raised.
                if (!SecurityManager.Instance.HasPermission(SecurityPermission.EventLogAdministration))
                {
                    string message = SecurityMessage.GetDescription(SecurityMessage.MsgNum.CREntryNoPermission, System.Security.Principal.WindowsIdentity.GetCurrent().Name,
                                                                    SecurityManager.SecurityPermissionText(SecurityPermission.EventLogAdministration),
                                                                    SecurityManager.SecurityApplicationText(SecurityPermission.EventLogAdministration));

                    INotification notify = IoC.Get<INotification>();
                    notify.Notify(message, string.Empty, NotificationResultOption.Ok,
                    NotificationImage.Error, NotificationResult.Ok);

                    return;
                }

                BusyCursor.Wait();

                var loggingClient = new LoggingService
                {
                    ServerAddress = this._messageWatcher.MessageServer,
                    ServerAddressPort = this._messageWatcher.MessageServerPort
                };

                // The delete is limited to the current integration key and service instance name,
                // and the grid is refreshed afterwards.
                loggingClient.ClearMessages(this.IntegrationFilterKey, this.ServiceInstanceNameFilterKey);
                this._messageDataModelAsync.Refresh();
            }
            catch (Exception ex)
            {
                // Any failure in the delete or the refresh is shown to the user as an error
                // notification with the flattened message and is not rethrown.
                INotification notify = IoC.Get<INotification>();
                string msg = string.Format(Resources.Message_ClearDatabaseError, ex.FlattenMessage());

                notify.Notify(msg, Resources.MessageHeader,
                NotificationResultOption.Ok, NotificationImage.Error, NotificationResult.Ok);
            }

            // Reached after a successful clear or a handled failure, but not after the permission
            // return above.
            base.NotifyOfPropertyChange(() => this.MessagesItemsSource);
            base.NotifyOfPropertyChange(() => this.HasNoHistoryFilterItems);
            base.NotifyOfPropertyChange(() => this.HasHistoryFilterItems);
        }

        /// <summary>
        /// This timer callback is executed every second and will update the messages displayed in the UI if the _messagesAreDirty flag is set.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        private void Timer_RefreshMessages(object sender)
        {
            // TryEnter does not block, so a tick that finds the lock held does nothing and leaves
            // the dirty flag for the next tick.
            if (Monitor.TryEnter(this._timerLock))
            {
                try
                {
                    if (this._messagesAreDirty)
                    {
                        // The flag is cleared before the refresh is queued, so a message handled
                        // during the refresh sets it again and the next tick picks it up.
                        this._messagesAreDirty = false;

                        // Update the grid on the UI thread and not the background thread!
                        Action uiAction = () =>
                        {
                            try
                            {
                                // This runs on the UI thread, so reading the property here may
                                // create the source there.
                                if (this.MessagesItemsSource != null)
                                {
                                    this.MessagesItemsSource.Refresh();
                                }
                            }
                            catch (Exception ex)
                            {
                                _log.Error("An error occurred while refreshing history messages. Details: {0}", ex.FlattenMessage());
                            }
                        };

                        // Queues the refresh on the UI thread; errors thrown by the refresh are
                        // logged inside the action and not passed back to the timer.
                        Caliburn.Micro.Execute.OnUIThread(uiAction);
                    }
                }
                finally
                {
                    // The lock is released in finally, so a failure inside the tick cannot block
                    // the ticks that follow.
                    Monitor.Exit(this._timerLock);
                }
            }
        }
    }
}
