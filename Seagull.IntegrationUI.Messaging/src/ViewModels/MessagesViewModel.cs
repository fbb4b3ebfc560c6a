/*
 * Shows integration log messages in a filterable WPF grid and drives its toolbar and context-menu
 * commands. The shared MessageWatcher supplies the message collection, and the collection's change
 * callbacks republish new messages and refresh the per-severity count captions. The filter keys
 * and Show* toggles are turned by CreateGridFilter into one filter string that the view binds to.
 * Caliburn event-aggregator messages carry log entries in, and carry search, playback and
 * grid-navigation requests out. Child dialogs get a new view model built on the same watcher, with
 * this view's filter keys copied onto it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using System.Collections.Generic;

using Caliburn.Micro;

using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

using Seagull.Wpf;
using Seagull.Wpf.BindingMarkup;
using Seagull.Wpf.Mvvm.Services;

using Seagull.IntegrationUI.Messaging.Models;
using Seagull.IntegrationUI.Messaging.Models.Interfaces;

using Seagull.IntegrationUI.Messaging.Properties;

namespace Seagull.IntegrationUI.Messaging.ViewModels
{
  /// <summary>
  /// Screen for one message grid; it handles LogIntegrationMessage to add entries and
  /// NewIntegrationMessage to refresh counts once it is subscribed to the aggregator.
  /// </summary>
  public class MessagesViewModel :
    Screen,
    IHandle<LogIntegrationMessage>,
    IHandle<Messages.NewIntegrationMessage>
  {
    private static Log _log = new Log();

    private IEventAggregator _eventAggregator = null;

    private MessagesFileDialog _fileDialog = null;

    /// <summary>
    /// Same watcher instance is handed to every child view model this screen creates, so all of
    /// them read one message store.
    /// </summary>
    private MessageWatcher _messageWatcher = null;

    // Filter items - by default a new integration service view will
    // use its parent filter info.
    private System.Guid _integrationFileFilterKey = System.Guid.Empty;
    /// <summary>
    /// Empty Guid means "no filter on this field"; CreateGridFilter skips a key whose value is
    /// Guid.Empty or whose string is blank.
    /// </summary>
    private System.Guid _integrationFilterKey = System.Guid.Empty;
    private System.Guid _actionFilterKey = System.Guid.Empty;
    private string _serviceInstanceNameFilterKey = string.Empty;

    /// <summary>
    /// When true, CreateGridFilter does not add the IgnoreFiltering=True branch, so messages
    /// flagged to bypass filtering are held to the integration keys like any other.
    /// </summary>
    protected bool _performHistoryFiltering = false;

    private string _searchText = string.Empty;

    private bool _showErrors = true;
    private bool _clearAllMessages = false;
    private bool _showLatestMessages = true;
    private bool _showWarnings = true;
    private bool _showMessages = true;
    private bool _showTrace = true;
    private bool _showEvents = true;
    private Visibility _traceToggleVisibility = Visibility.Hidden;

    private string _filterString = string.Empty;

    /// <summary>
    /// Backing store for HistoryFilterItems; it is passed on as is to the history dialog's view
    /// model.
    /// </summary>
    public List<HistoryFilterItem> _historyFilterItems = null;

    public MessagesViewModel(MessageWatcher watcher)
    {
      // Aggregator comes from the IoC container and is used both to publish outgoing messages and
      // to subscribe this instance at the end of the constructor.
      _eventAggregator = IoC.Get<IEventAggregator>();
      _fileDialog = new MessagesFileDialog();
      _messageWatcher = watcher;

      // Assigning through the Messages setter wires the collection's ListChanged and
      // NotifyListChanged callbacks to this instance.
      this.Messages = _messageWatcher.Messages;

      // Builds the initial filter from the default toggles (all shown) and empty keys, so the grid
      // has a filter string before any key is set.
      GridFilterString = CreateGridFilter();

      // Trace messages are logged, but may not be displayed in the message
      // window.
      TraceToggleVisibility = Visibility.Collapsed;
      TraceToggleVisibility = Visibility.Visible;

      // Only this configuration value decides the final visibility of the trace toggle, and a
      // missing setting reads as false. True shows the toggle; false uses Hidden, so the toggle
      // keeps its layout space.
      var showTraceMessages
        = (AppConfigExtensions.Get<bool>("MessagingClient.ShowTraceMessages", false) == true);

      TraceToggleVisibility = (showTraceMessages == true) ? Visibility.Visible : Visibility.Hidden;

      // Message grid related commands.
      RowDoubleClickCommand = new DevExpress.Mvvm.DelegateCommand<object>((row) => ExecuteRowDoubleClickCommand(row));

      // Context menu commands.
      MenuContextCommand_PlaybackIntegrationEvent =
        new DevExpress.Mvvm.DelegateCommand<object>((row) => MenuContextItem_PlaybackIntegrationEvent(row), MenuContextItem_CanPlaybackIntegrationEvent);

      // Passing the Can* method as the second argument lets the command enable the menu item only
      // for rows of the matching event kind.
      MenuContextCommand_PlaybackActionEvent =
        new DevExpress.Mvvm.DelegateCommand<object>((row) => MenuContextItem_PlaybackActionEvent(row), MenuContextItem_CanPlaybackActionEvent);

      MenuContextCommand_ShowLatestMessages =
        new DevExpress.Mvvm.DelegateCommand<object>((row) => MenuContextItem_ShowLatestMessages(row));

      MenuContextCommand_ClearMessages =
        new DevExpress.Mvvm.DelegateCommand<object>((row) => MenuContextItem_ClearMessages(row));

      MenuContextCommand_CopyMessageToClipboard =
        new DevExpress.Mvvm.DelegateCommand<object>((row) => MenuContextItem_CopyMessageToClipboard(row));

      // Export takes a format string rather than a row, which the menu supplies as the command
      // parameter.
      MenuContextCommand_ExportMessages =
        new DevExpress.Mvvm.DelegateCommand<string>(exportType => MenuContextItem_ExportMessages(exportType));

      MenuContextCommand_ViewMessageDetails =
        new DevExpress.Mvvm.DelegateCommand<object>((rowMessage) => MenuContextItem_ViewMessageDetails(rowMessage));

      MenuContextCommand_ViewAllMessages =
        new DevExpress.Mvvm.DelegateCommand<object>((rowMessage) => MenuContextItem_ViewAllMessages(rowMessage));

      // Message subscriptions
      _eventAggregator.Subscribe(this);
    }

    #region Message properties and events

    /// <summary>
    /// Each filter-key setter rebuilds GridFilterString and refreshes the count captions, but
    /// raises no change notification for the key property itself.
    /// </summary>
    public System.Guid IntegrationFileFilterKey
    {
      set
      {
        _integrationFileFilterKey = value;
        GridFilterString = CreateGridFilter();
        NotifyShowLevelText();
      }
      get => _integrationFileFilterKey;
    }

    public System.Guid IntegrationFilterKey
    {
      set
      {
        _integrationFilterKey = value;
        GridFilterString = CreateGridFilter();
        NotifyShowLevelText();
      }
      get => _integrationFilterKey;
    }

    public System.Guid ActionFilterKey
    {
      set
      {
        _actionFilterKey = value;
        GridFilterString = CreateGridFilter();
        NotifyShowLevelText();
      }
      get => _actionFilterKey;
    }

    public string ServiceInstanceNameFilterKey
    {
      set
      {
        _serviceInstanceNameFilterKey = value;
        GridFilterString = CreateGridFilter();
        NotifyShowLevelText();
      }
      get => _serviceInstanceNameFilterKey;
    }

    /// <summary>
    /// Setting the search text only stores it and notifies; the grid filter is rebuilt with it only
    /// when SearchMessages runs.
    /// </summary>
    public string SearchText
    {
      get { return _searchText; }
      set
      {
        _searchText = value;
        NotifyOfPropertyChange(() => SearchText);
      }
    }

    public bool ShowErrors
    {
      get { return _showErrors; }
      set
      {
        _showErrors = value;
        GridFilterString = CreateGridFilter();
        NotifyOfPropertyChange(() => ShowErrors);
      }
    }

    /// <summary>
    /// Works as a one-shot trigger: setting true clears the messages, then drops back to false and
    /// notifies again, so a bound toggle springs back after each use.
    /// </summary>
    public bool ClearAllMessages
    {
      get { return _clearAllMessages; }
      set
      {
        _clearAllMessages = value;
        NotifyOfPropertyChange(() => ClearAllMessages);

        if(_clearAllMessages == true)
        {
          ClearMessages();

          _clearAllMessages = false;
          NotifyOfPropertyChange(() => ClearAllMessages);
        }
      }
    }

    /// <summary>
    /// Only stores and notifies; unlike the other Show* toggles it does not rebuild the grid
    /// filter.
    /// </summary>
    public bool ShowLatestMessages
    {
      get { return _showLatestMessages; }
      set
      {
        _showLatestMessages = value;
        NotifyOfPropertyChange(() => ShowLatestMessages);
      }
    }

    public bool ShowWarnings
    {
      get { return _showWarnings; }
      set
      {
        _showWarnings = value;
        GridFilterString = CreateGridFilter();
        NotifyOfPropertyChange(() => ShowWarnings);
      }
    }

    public bool ShowMessages
    {
      get { return _showMessages; }
      set
      {
        _showMessages = value;
        GridFilterString = CreateGridFilter();
        NotifyOfPropertyChange(() => ShowMessages);
      }
    }

    public bool ShowTrace
    {
      get { return _showTrace; }
      set
      {
        _showTrace = value;
        GridFilterString = CreateGridFilter();
        NotifyOfPropertyChange(() => ShowTrace);
      }
    }

    public bool ShowEvents
    {
      get { return _showEvents; }
      set
      {
        _showEvents = value;
        GridFilterString = CreateGridFilter();
        NotifyOfPropertyChange(() => ShowEvents);
      }
    }

    /// <summary>
    /// Count of -1 selects the empty-count resource, 0 or 1 the single-count format, and anything
    /// larger the multi-count format (for example 5 gives the multi-count text with "5"). The base
    /// GetSeverityMessageLevelCount returns -1, so unless a subclass overrides it every caption
    /// shows its empty-count text.
    /// </summary>
    public string ShowMessagesText
    {
      get
      {
        var count = GetSeverityMessageLevelCount(IntegrationMessageSeverityLevel.Information, false);

        if (count <= -1)
        {
          return string.Format(Messaging.Properties.Resources.IntegrationMessage_InformationEmptyCount);
        }
        if (count <= 1)
        {
          return string.Format(Messaging.Properties.Resources.IntegrationMessage_InformationSingleCount, count.ToString());
        }
        return string.Format(Messaging.Properties.Resources.IntegrationMessage_InformationMultiCount, count.ToString());
      }
    }

    public string ShowWarningsText
    {
      get
      {
        var count = GetSeverityMessageLevelCount(IntegrationMessageSeverityLevel.Warning, false);

        if (count <= -1)
        {
          return string.Format(Messaging.Properties.Resources.IntegrationMessage_WarningEmptyCount);
        }
        if (count <= 1)
        {
          return string.Format(Messaging.Properties.Resources.IntegrationMessage_WarningSingleCount, count.ToString());
        }
        return string.Format(Messaging.Properties.Resources.IntegrationMessage_WarningMultiCount, count.ToString());
      }
    }

    public string ShowErrorsText
    {
      get
      {
        var count = GetSeverityMessageLevelCount(IntegrationMessageSeverityLevel.Error, false);

        if (count <= -1)
        {
          return string.Format(Messaging.Properties.Resources.IntegrationMessage_ErrorEmptyCount);
        }
        if (count <= 1)
        {
          return string.Format(Messaging.Properties.Resources.IntegrationMessage_ErrorSingleCount, count.ToString());
        }
        return string.Format(Messaging.Properties.Resources.IntegrationMessage_ErrorMultiCount, count.ToString());
      }
    }

    public string ShowTraceText
    {
      get
      {
        var count = GetSeverityMessageLevelCount(IntegrationMessageSeverityLevel.Trace, false);

        if (count <= -1)
        {
          return string.Format(Messaging.Properties.Resources.IntegrationMessage_TraceEmptyCount);
        }
        if (count <= 1)
        {
          return string.Format(Messaging.Properties.Resources.IntegrationMessage_TraceSingleCount, count.ToString());
        }
        return string.Format(Messaging.Properties.Resources.IntegrationMessage_TraceMultiCount, count.ToString());
      }
    }

    public string ShowEventText
    {
      get
      {
        // Event caption asks for Information-level messages with isEvent true, which separates
        // events from the plain information messages counted by ShowMessagesText.
        var count = GetSeverityMessageLevelCount(IntegrationMessageSeverityLevel.Information, true);

        if (count <= -1)
        {
          return string.Format(Messaging.Properties.Resources.IntegrationMessage_EventEmptyCount);
        }
        if (count <= 1)
        {
          return string.Format(Messaging.Properties.Resources.IntegrationMessage_EventSingleCount, count.ToString());
        }
        return string.Format(Messaging.Properties.Resources.IntegrationMessage_EventMultiCount, count.ToString());
      }
    }

    public Visibility TraceToggleVisibility
    {
      get { return _traceToggleVisibility; }
      set
      {
        _traceToggleVisibility = value;
        NotifyOfPropertyChange(() => TraceToggleVisibility);
      }
    }

    /// <summary>
    /// View binds to this string as its grid filter; every change to a key or Show* toggle replaces
    /// it with a freshly built filter.
    /// </summary>
    public string GridFilterString
    {
      get { return _filterString; }
      set
      {
        _filterString = value;
        NotifyOfPropertyChange(() => GridFilterString);
      }
    }

    #endregion

    #region Grid properties

    /// <summary>
    /// Grid rows are the collection's DataSet, so refreshing the grid means raising a change
    /// notification for this property.
    /// </summary>
    public IList<IIntegrationMessage> MessageData
    {
      get
      {
        return this.Messages.DataSet;
      }
    }

    public int MessageDataCount
    {
      get
      {
        return this.Messages.DataSet.Count;
      }
    }

    public List<HistoryFilterItem> HistoryFilterItems
    {
      get
      {
        return _historyFilterItems;
      }
      set
      {
        _historyFilterItems = value;
        NotifyOfPropertyChange(() => HistoryFilterItems);
      }
    }

    public ICommand RowDoubleClickCommand { get; private set; }
    public ICommand MenuContextCommand_PlaybackIntegrationEvent { get; private set; }
    public ICommand MenuContextCommand_PlaybackActionEvent { get; private set; }
    public ICommand MenuContextCommand_ShowLatestMessages { get; private set; }
    public ICommand MenuContextCommand_ClearMessages { get; private set; }
    public ICommand MenuContextCommand_CopyMessageToClipboard { get; private set; }
    public ICommand MenuContextCommand_ExportMessages { get; private set; }
    public ICommand MenuContextCommand_ViewMessageDetails { get; private set; }
    public ICommand MenuContextCommand_ViewAllMessages { get; private set; }

    #endregion

    #region Message handlers

    /// <summary>
    /// Refreshes counts and the grid when the wrapped message is null. It refreshes counts only
    /// when the message matches this view's integration GUID and service instance name. A message
    /// for any other integration or instance is ignored.
    /// </summary>
    public virtual void Handle(Messages.NewIntegrationMessage message)
    {
      if (message == null)
      {
        return;
      }

      if (message.Message == null)
      {
        NotifyShowLevelText();
        NotifyOfPropertyChange(() => MessageData);
        return;
      }

      if (message.Message.IntegrationGUID == IntegrationFilterKey
        && message.Message.ServiceInstanceName == ServiceInstanceNameFilterKey)
      {
        NotifyShowLevelText();
        return;
      }
    }

    #endregion

    public void Handle(LogIntegrationMessage message)
    {
      // IgnoreFiltering lets the entry pass through the Or branch of the level filter even when it
      // does not match the integration keys.
      message.Message.IgnoreFiltering
        = true;

      // The current integration makes use of the custom message.  We need to
      // specify the integrationGUID so that the message can be grouped
      // correctly.
      message.Message.IntegrationFileGUID
        = IntegrationFileFilterKey;

      // Stamping with this view's current file and integration keys places the entry in the group
      // of the view that received it; with no keys set, both are Guid.Empty.
      message.Message.IntegrationGUID
        = IntegrationFilterKey;

      // Ticks and DateTime are taken from one DateTime.Now read, so both timestamp fields describe
      // the same instant.
      var timestamp = System.DateTime.Now;
      message.Message.MessageTimestampTicks
        = timestamp.Ticks;

      message.Message.MessageTimestamp
        = timestamp;

      // Add the message.
      Messages.Add(message.Message);
      // Notifying MessageData makes the grid re-read the collection that now holds the added
      // entry.
      NotifyOfPropertyChange(() => MessageData);
    }

    #region Base overrides

    protected override void OnActivate()
    {
      base.OnActivate();
    }

    #endregion

    #region MVVM / UI interaction

    /// <summary>
    /// Allows the user to view the complete details of a message in a dialog.
    /// </summary>
    /// <param name="rowMessage"></param>
    public void ShowMessageDetailsDialog(object rowMessage)
    {
      // Only IntegrationMessage rows open the dialog; any other parameter, including null, returns
      // without showing anything.
      var message = rowMessage as IntegrationMessage;

      if(message == null)
      {
        return;
      }

      BusyCursor.Wait();

      var viewModel = new MessageDetailsViewModel(message);

      viewModel.ShowDialog();
    }

    public void ShowOutputMessagesDialog()
    {
      BusyCursor.Wait();

      // New view model shares this watcher, and its filter keys are copied from this one. Each key
      // assignment rebuilds the child's filter before the dialog opens.
      var viewModel
        = new MessagesViewModel(_messageWatcher);

      viewModel.IntegrationFileFilterKey
        = IntegrationFileFilterKey;

      viewModel.IntegrationFilterKey
        = IntegrationFilterKey;

      viewModel.ActionFilterKey
        = ActionFilterKey;

      viewModel.ServiceInstanceNameFilterKey
        = ServiceInstanceNameFilterKey;

      var dialog = new OutputMessagesDialogViewModel(viewModel);

      dialog.ShowDialog();
    }

    public void ShowHistoryMessagesDialog()
    {
      BusyCursor.Wait();

      var viewModel
        = new HistoryMessagesViewModel(_messageWatcher);

      viewModel.IntegrationFileFilterKey
        = IntegrationFileFilterKey;

      viewModel.IntegrationFilterKey
        = IntegrationFilterKey;

      viewModel.ActionFilterKey
        = ActionFilterKey;

      viewModel.ServiceInstanceNameFilterKey
        = ServiceInstanceNameFilterKey;

      // History view also receives this view's history filter items, and the current integration
      // is selected in it before the dialog is shown.
      viewModel.HistoryFilterItems
        = HistoryFilterItems;

      viewModel.SelectIntegration(IntegrationFilterKey);

      var dialog = new HistoryMessagesDialogViewModel(viewModel);

      dialog.ShowDialog();
    }

    public virtual void ClearMessages()
    {
      try
      {
        BusyCursor.Wait();

        // Clearing goes through the watcher resolved from the container, removing the messages for
        // the current integration GUID and service instance name.
        var messageWatcher = IoC.Get<MessageWatcher>();

        messageWatcher.RemoveMessages(IntegrationFilterKey, ServiceInstanceNameFilterKey);

        NotifyOfPropertyChange(() => MessageData);
      }
      catch (System.Exception ex)
      {
        // Any failure is shown to the user through the notification service, with the exception's
        // flattened message placed in the clear-database error text, rather than passed on to the
        // caller.
        var messageBox = IoC.Get<INotification>();

        messageBox.Notify(string.Format(Resources.Message_ClearDatabaseError, ex.FlattenMessage()), Resources.MessageHeader, NotificationResultOption.Ok, NotificationImage.Error, NotificationResult.OK);
      }
    }

    #endregion

    #region Grid actions

    /// <summary>
    /// Currently opens the details view for a row.
    /// </summary>
    /// <param name="row">IMessage fed from the DataRow binding</param>
    public void ExecuteRowDoubleClickCommand(object row)
    {
      ShowMessageDetailsDialog(row);
    }

    #endregion

    #region Filter/search commands

    public void SearchMessages()
    {
      // Rebuilds the filter with the current SearchText, tells subscribers about the search, then
      // refreshes the count captions.
      GridFilterString = CreateGridFilter();

      _eventAggregator.Publish(
        new Messages.LogMessageSearchMessage(
          SearchText));

      NotifyShowLevelText();
    }

    #endregion

    #region File dialogs

    public void ExportToFile(string fileFormat)
    {
      // Export runs inside the save-dialog callback, with the chosen file path. The format is
      // matched case-insensitively: "csv" selects CSV, and any other value, including "xml", falls
      // back to XML.
      _fileDialog.Save(selectedFile =>
      {
        var exportFormat = ExportFormat.Xml;

        switch (fileFormat.ToLower())
        {
          case "csv":
            exportFormat = ExportFormat.Csv;
            break;

          case "xml":
          default:
            exportFormat = ExportFormat.Xml;
            break;
        }

        this.Messages.ExportToFile(selectedFile, exportFormat);
      });
    }

    #endregion

    #region Context menu item handlers

    /// <summary>
    /// Sets the filter information to see only the latest messages.
    /// </summary>
    public void NavigateToLatestMessages()
    {
      ShowLatestMessages = true;
    }

    public void MenuContextItem_PlaybackIntegrationEvent(object rowMessage)
    {
      var message = rowMessage as IntegrationMessage;

      if (message == null)
      {
        return;
      }

      // Playback needs a non-blank stored action state; without it nothing is published and the
      // view stays where it is.
      if (string.IsNullOrWhiteSpace(message.IntegrationActionState))
      {
        return;
      }

      var eventAggregator = IoC.Get<IEventAggregator>();

      eventAggregator.Publish(
        new Messages.PlaybackIntegrationMessage(
          message.IntegrationActionState));

      // After playback is requested, the view switches to showing the latest messages.
      NavigateToLatestMessages();
    }

    public bool MenuContextItem_CanPlaybackIntegrationEvent(object rowMessage)
    {
      var message = rowMessage as IntegrationMessage;

      if (message == null)
      {
        return false;
      }

      // Enables integration-event playback only for rows flagged as integration events; a null or
      // non-IntegrationMessage parameter disables the item.
      return message.IsIntegrationEvent;
    }

    public void MenuContextItem_PlaybackActionEvent(object rowMessage)
    {
      var message = rowMessage as IntegrationMessage;

      if (message == null)
      {
        return;
      }

      if (string.IsNullOrWhiteSpace(message.IntegrationActionState))
      {
        return;
      }

      var eventAggregator = IoC.Get<IEventAggregator>();

      eventAggregator.Publish(
        new Messages.PlaybackActionMessage(
          message.IntegrationActionState));

      NavigateToLatestMessages();
    }

    public bool MenuContextItem_CanPlaybackActionEvent(object rowMessage)
    {
      var message = rowMessage as IntegrationMessage;

      if (message == null)
      {
        return false;
      }

      return message.IsActionEvent;
    }

    public void MenuContextItem_ShowLatestMessages(object rowMessage)
    {
      // Row is only checked for being an IntegrationMessage, so the command does nothing when
      // invoked without a message row.
      var message = rowMessage as IntegrationMessage;

      if (message == null)
      {
        return;
      }

      NavigateToLatestMessages();
    }

    public void MenuContextItem_ClearMessages(object rowMessage)
    {
      var message = rowMessage as IntegrationMessage;

      if (message == null)
      {
        return;
      }

      ClearMessages();
    }

    public void MenuContextItem_CopyMessageToClipboard(object rowMessage)
    {
      var message = rowMessage as IntegrationMessage;

      if (message == null)
      {
        return;
      }

      // Copies just the message text of the row to the clipboard, not the row's other fields.
      Clipboard.SetText(message.Message);
    }

    public void MenuContextItem_ExportMessages(string exportType)
    {
      // Null or blank export types are ignored here, so ExportToFile is only reached with a
      // non-blank format string.
      if (string.IsNullOrWhiteSpace(exportType))
      {
        return;
      }

      ExportToFile(exportType);
    }

    public void MenuContextItem_ViewMessageDetails(object rowMessage)
    {
      var message = rowMessage as IntegrationMessage;

      if (message == null)
      {
        return;
      }

      ShowMessageDetailsDialog(rowMessage);
    }

    public void MenuContextItem_ViewAllMessages(object rowMessage)
    {
      // Row parameter is ignored; the dialog always opens with this view's current filter keys.
      ShowOutputMessagesDialog();
    }

    #endregion

    #region Message filtering

    /// <summary>
    /// Builds: (IgnoreFiltering=True OR (all set keys ANDed)) AND (severity/type alternatives ORed)
    /// AND optional text search. For example, with only IntegrationFilterKey G and
    /// ServiceInstanceName 'A' set, and only ShowErrors on, the result is IgnoreFiltering OR
    /// ([IntegrationGUID]={G} AND [ServiceInstanceName]='A'), ANDed with
    /// [SeverityLevelString]='Error'.
    /// </summary>
    private string CreateGridFilter()
    {
      var filterExpressionGroup = new Filtering.FilterExpressionGroup() { Conjuction = Filtering.FilterConjuction.And };

      var levelFilterExpressionGroup = new Filtering.FilterExpressionGroup() { Conjuction = Filtering.FilterConjuction.Or };

      var filterExpression = new Filtering.FilterExpressionGroup() { Conjuction = Filtering.FilterConjuction.Or };

      var integrationFilterExpressionGroup = new Filtering.FilterExpressionGroup() { Conjuction = Filtering.FilterConjuction.And };

      var integrationIgnoreFilteringExpressionItem = new Filtering.FilterExpression()
      {
        Left = "[IgnoreFiltering]",
        Right = "True",
        Condition = Filtering.FilterCondition.Equal
      };

      var hasFilter = false;

      if (IntegrationFileFilterKey != System.Guid.Empty)
      {
        // Just use integration information
        var integrationFilterExpressionItemIntegrationFileGuid = new Filtering.FilterExpression()
        {
          Left = "[IntegrationFileGUID]",
          Right = string.Format("{{{0}}}", IntegrationFileFilterKey.ToString()),
          Condition = Filtering.FilterCondition.Equal
        };

        integrationFilterExpressionGroup.Add(integrationFilterExpressionItemIntegrationFileGuid);

        hasFilter = true;
      }

      if (IntegrationFilterKey != System.Guid.Empty)
      {
        var integrationFilterExpressionItemIntegrationGuid = new Filtering.FilterExpression()
        {
          Left = "[IntegrationGUID]",
          Right = string.Format("{{{0}}}", IntegrationFilterKey.ToString()),
          Condition = Filtering.FilterCondition.Equal
        };

        integrationFilterExpressionGroup.Add(integrationFilterExpressionItemIntegrationGuid);

        hasFilter = true;
      }

      if (!string.IsNullOrWhiteSpace(ServiceInstanceNameFilterKey))
      {
        var integrationFilterExpressionItemInstanceName = new Filtering.FilterExpression()
        {
          Left = "[ServiceInstanceName]",
          Right = string.Format("'{0}'", ServiceInstanceNameFilterKey),
          Condition = Filtering.FilterCondition.Equal
        };

        integrationFilterExpressionGroup.Add(integrationFilterExpressionItemInstanceName);

        hasFilter = true;
      }

      if (ActionFilterKey != System.Guid.Empty)
      {
        var integrationFilterExpressionItemActionGuid = new Filtering.FilterExpression()
        {
          Left = "[ActionGUID]",
          Right = string.Format("{{{0}}}", ActionFilterKey.ToString()),
          Condition = Filtering.FilterCondition.Equal
        };

        integrationFilterExpressionGroup.Add(integrationFilterExpressionItemActionGuid);

        hasFilter = true;
      }

      // Integration group and its IgnoreFiltering alternative are added only when at least one key
      // is set; with no keys the level group stays empty.
      if (hasFilter)
      {
        // We don't want to hide certain messages -> IgnoreFiltering flag is set for
        // messages that scope to "outside" the integration service.  For example, an
        // error occurs that prevents an integration from running, it shouldn't be
        // filtered out once a user tries to run the integration again.

        if (_performHistoryFiltering == false)
        {
          levelFilterExpressionGroup.Add(integrationIgnoreFilteringExpressionItem);
        }

        levelFilterExpressionGroup.Add(integrationFilterExpressionGroup);
      }

      if (ShowErrors)
      {
        filterExpression.Add(CreateGridSeverityFilter("Error"));
      }

      if (ShowWarnings)
      {
        filterExpression.Add(CreateGridSeverityFilter("Warning"));
      }

      // Information severity as a whole is shown only when both ShowMessages and ShowEvents are
      // on; with just one of them on, one of the narrower branches below covers its half.
      if (ShowMessages && ShowEvents)
      {
        filterExpression.Add(CreateGridSeverityFilter("Information"));
      }

      if (ShowTrace)
      {
        filterExpression.Add(CreateGridSeverityFilter("Trace"));
      }

      // Events branch matches integration and action event types at any severity, ORed with the
      // severity entries above.
      if (ShowEvents)
      {
        var integrationEventExpressionGroup = new Filtering.FilterExpressionGroup() { Conjuction = Filtering.FilterConjuction.Or };

        var integrationEventExpressionItemQuery = new Filtering.FilterExpression()
        {
          Left = "[MessageType]",
          Right = string.Format("'{0}'", IntegrationMessageType.IntegrationEvent),
          Condition = Filtering.FilterCondition.Equal
        };

        var actionEventExpressionItemQuery = new Filtering.FilterExpression()
        {
          Left = "[MessageType]",
          Right = string.Format("'{0}'", IntegrationMessageType.ActionEvent),
          Condition = Filtering.FilterCondition.Equal
        };

        integrationEventExpressionGroup.Add(integrationEventExpressionItemQuery);
        integrationEventExpressionGroup.Add(actionEventExpressionItemQuery);

        filterExpression.Add(integrationEventExpressionGroup);
      }
      else if (ShowMessages)
      {
        var integrationQueryExpressionGroup = new Filtering.FilterExpressionGroup() { Conjuction = Filtering.FilterConjuction.Or };

        var integrationQueryExpressionItemQuery = new Filtering.FilterExpression()
        {
          Left = "[MessageType]",
          Right = string.Format("'{0}'", IntegrationMessageType.Integration),
          Condition = Filtering.FilterCondition.Equal
        };

        var actionQueryExpressionItemQuery = new Filtering.FilterExpression()
        {
          Left = "[MessageType]",
          Right = string.Format("'{0}'", IntegrationMessageType.Action),
          Condition = Filtering.FilterCondition.Equal
        };

        integrationQueryExpressionGroup.Add(integrationQueryExpressionItemQuery);
        integrationQueryExpressionGroup.Add(actionQueryExpressionItemQuery);

        var informationExpressionGroup = new Filtering.FilterExpressionGroup() { Conjuction = Filtering.FilterConjuction.And };

        informationExpressionGroup.Add(CreateGridSeverityFilter("Information"));
        informationExpressionGroup.Add(integrationQueryExpressionGroup);

        filterExpression.Add(informationExpressionGroup);
      }

      filterExpressionGroup.Add(levelFilterExpressionGroup);
      filterExpressionGroup.Add(filterExpression);

      // Search is ANDed on top, so it narrows whatever the level and severity parts already allow;
      // blank text adds no condition.
      if (string.IsNullOrWhiteSpace(SearchText) == false)
      {
        filterExpressionGroup.Add(
          CreateSearchMessageFilter(SearchText));
      }

      return filterExpressionGroup.ToString();
    }

    /// <summary>
    /// Severity value is quoted as a string literal and compared with the SeverityLevelString
    /// column, e.g. 'Warning'.
    /// </summary>
    private Filtering.FilterExpression CreateGridSeverityFilter(string severity)
    {
      return new Filtering.FilterExpression()
      {
        Left = "[SeverityLevelString]",
        Right = string.Format("'{0}'", severity),
        Condition = Filtering.FilterCondition.Equal
      };
    }

    private Filtering.FilterExpression CreateSearchMessageFilter(string searchText)
    {
      return new Filtering.FilterExpression()
      {
        Left = "[Message]",
        Right = string.Format("'{0}'", searchText.Replace("'", "''")),
        Condition = Filtering.FilterCondition.Contains
      };
    }

    #endregion

    #region Properties that should be complete

    /// <summary>
    /// Runs on each collection change. It moves the grid to its first row, republishes the message
    /// as NewIntegrationMessage (which this instance's own Handle also receives) and refreshes the
    /// counts. It forwards the text to the control log only when the count is positive and a
    /// message exists.
    /// </summary>
    protected void Messages_PropertyChanged(int count, IIntegrationMessage message)
    {
      _eventAggregator.Publish(new Messages.GridMoveToFirstRowMessage());

      _eventAggregator.Publish(
        new Messages.NewIntegrationMessage(message));

      NotifyShowLevelText();

      if (count > 0 && message != null)
      {
        // The severity cast maps by numeric value, so the two severity enums must keep matching
        // underlying values.
        _eventAggregator.Publish(
          new Messages.LogMessageInControlMessage(message.IntegrationName, message.Message, (Messages.LogMessageInControlMessage.SeverityLevel)message.SeverityLevel));
      }
    }

    /// <summary>
    /// Raises change notifications for all five count captions so the view re-reads each one after
    /// filters or messages change.
    /// </summary>
    private void NotifyShowLevelText()
    {
      NotifyOfPropertyChange(() => ShowErrorsText);
      NotifyOfPropertyChange(() => ShowWarningsText);
      NotifyOfPropertyChange(() => ShowMessagesText);
      NotifyOfPropertyChange(() => ShowTraceText);
      NotifyOfPropertyChange(() => ShowEventText);
    }

    #endregion

    #region Properties that should move to abstract

    /// <summary>
    /// Base implementation reports -1 for every level, which the caption getters treat as "no count
    /// available"; derived classes override it to supply real counts.
    /// </summary>
    protected virtual int GetSeverityMessageLevelCount(IntegrationMessageSeverityLevel severityLevel, bool isEvent)
    {
      return -1;
    }

    #endregion

    #region Properties that require refactoring

    /// <summary>
    /// Setter attaches this instance's callbacks to the new collection, and a null value skips the
    /// wiring. The getter creates an IntegrationServiceMessageCollection on first read when none
    /// has been assigned.
    /// </summary>
    protected IIntegrationMessageCollection<IIntegrationMessage> Messages
    {
      set
      {
        _messages = value;

        if(_messages != null)
        {
            _messages.ListChanged =
              (count, message) => { Messages_PropertyChanged(count, message); };

            _messages.NotifyListChanged =
              () => { NotifyShowLevelText(); };
        }
      }

      get
      {
        if (_messages == null)
        {
          _messages = new IntegrationServiceMessageCollection();
        }

        return _messages;
      }
    }

    private IIntegrationMessageCollection<IIntegrationMessage> _messages = null;

    #endregion
  }
}
