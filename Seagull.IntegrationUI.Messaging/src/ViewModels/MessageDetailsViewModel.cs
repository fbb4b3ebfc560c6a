using Caliburn.Micro;
using DevExpress.Mvvm;
using Seagull.Framework.Extensions;
using Seagull.IntegrationUI.Messaging.Models;
using Seagull.IntegrationUI.Messaging.Properties;
using Seagull.IntegrationUI.Messaging.ViewModels.Messages;
using Seagull.Integrations;
using Seagull.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Seagull.IntegrationUI.Messaging.ViewModels
{
    /// <summary>
    /// View model for the detailed view of an integration action state.
    /// </summary>
    public class MessageDetailsViewModel : Screen
    {
        #region Fields

        private IntegrationMessage _message;
        private Models.IntegrationActionState _actionState;
        private bool _wrapMessageText = true;
        private List<VariableItem> _variablesList = new List<VariableItem>();

        #endregion Fields

        #region ConstructionAndDisposal

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageDetailsViewModel"/> class.
        /// </summary>
        /// <param name="message">The underlying Integration Engine message.</param>
        public MessageDetailsViewModel(IntegrationMessage message)
        {
            // message must not be null, because the following line dereferences it right away.
            _message = message;

            if (!string.IsNullOrWhiteSpace(_message.IntegrationActionState))
            {
                // Created only when action state is present; otherwise RowDoubleClickCommand stays
                // null and a double-click on a row runs nothing.
                this.RowDoubleClickCommand = new DelegateCommand<object>(ExecuteRowDoubleClickCommand);

                try
                {
                    // If FromXML throws, _actionState stays null and PlaybackIntegration does
                    // nothing. If the exception comes from the loop instead, the parsed state is
                    // kept and any variables added before the failure stay in the list.
                    _actionState = Models.IntegrationActionState.FromXML(_message.IntegrationActionState);

                    _actionState.ForEachVariableItem((variableName, variableValue) =>
                    {
                        // ignore internal variables (such as email subjects, and formatter templates / filters) - this data is too much for reading the variables!
                        if (!VariableNames.IsInternalVariable(variableName))
                        {
                            _variablesList.Add(new VariableItem() { Key = variableName, Value = variableValue });
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Adds one error row in place of the variables, so the grid explains why no
                    // variables are shown.
                    _variablesList.Add(new VariableItem() { Key = Resources.Msg_ErrorSerializingVariablesKey, Value = string.Format(Resources.Msg_ErrorSerializingVariablesValue, ex.FlattenMessage()) });
                }
            }

            // Going through the setter raises change notification and also writes the same value
            // back into Settings. Save is never called in this class.
            WrapText = Properties.Settings.Default.MessageDetails_WrapText;
        }

        #endregion ConstructionAndDisposal

        #region Properties

        public List<VariableItem> VariablesList
        {
            get
            {
                return _variablesList;
            }
        }

        /// <summary>
        /// Gets the message type string representation.
        /// </summary>
        public string MessageType
        {
            get
            {
                if (_message == null)
                {
                    return string.Empty;
                }

                return _message.SeverityLevelString;
            }
        }

        /// <summary>
        /// Gets the name of the machine that the message came from.
        /// </summary>
        public string MachineName
        {
            get
            {
                if (_message == null)
                {
                    return string.Empty;
                }

                return _message.MachineName;
            }
        }

        /// <summary>
        /// Gets the message timestamp (local time).
        /// </summary>
        public string Timestamp
        {
            get
            {
                if (_message == null)
                {
                    return string.Empty;
                }

                // The ticks are used as they are, with Kind Unspecified. "F" formats them in the
                // current culture without converting the time zone.
                DateTime dateTime = new DateTime(_message.MessageTimestampTicks);

                return dateTime.ToString("F");
            }
        }

        /// <summary>
        /// Gets the message timestamp (UTC).
        /// </summary>
        public string TimestampUTC
        {
            get
            {
                if (_message == null)
                {
                    return string.Empty;
                }

                // "U" converts to UTC and treats an Unspecified value as local time. With a local
                // zone of UTC+2, a Timestamp of 14:00 shows as 12:00 here.
                DateTime dateTime = new DateTime(_message.MessageTimestampTicks);

                return dateTime.ToString("U");
            }
        }

        /// <summary>
        /// Gets the name of the action.
        /// </summary>
        public string ActionName
        {
            get
            {
                if (_message == null)
                {
                    return string.Empty;
                }

                return _message.ActionName;
            }
        }

        /// <summary>
        /// Gets the name of the integration.
        /// </summary>
        public string IntegrationName
        {
            get
            {
                if (_message == null)
                {
                    return string.Empty;
                }

                return _message.IntegrationName;
            }
        }

        /// <summary>
        /// Gets the name of the integration file.
        /// </summary>
        public string IntegrationFileIDName
        {
            get
            {
                if (_message == null)
                {
                    return string.Empty;
                }

                return _message.IntegrationFileName;
            }
        }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string UserName
        {
            get
            {
                if (_message == null)
                {
                    return string.Empty;
                }

                return _message.User;
            }
        }

        /// <summary>
        /// Gets the message text.
        /// </summary>
        public string Message
        {
            get
            {
                if (_message == null)
                {
                    return string.Empty;
                }

                return _message.Message;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the message includes action state.
        /// </summary>
        public bool HasMessageState
        {
            get
            {
                // Uses the same whitespace test as the constructor, so this is true exactly when
                // parsing of the action state was attempted.
                return !string.IsNullOrWhiteSpace(_message.IntegrationActionState);
            }
        }

        /// <summary>
        /// Gets the event fired when a row is double clicked.
        /// </summary>
        public ICommand RowDoubleClickCommand { get; private set; }

        /// <summary>
        /// Gets the check state of the wrap text menu item.
        /// </summary>
        public bool WrapText
        {
            get
            {
                return _wrapMessageText;
            }
            set
            {
                _wrapMessageText = value;
                NotifyOfPropertyChange(() => this.WrapText);
                // Every change is written into Settings immediately, so the next details window
                // opens with the same wrap choice.
                Properties.Settings.Default.MessageDetails_WrapText = _wrapMessageText;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the integration message represents an integration
        /// or action event.
        /// </summary>
        public bool IsIntegrationOrActionEvent
        {
            get
            {
                if (_message == null)
                {
                    return false;
                }

                return _message.IsIntegrationOrActionEvent;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Playback integration.
        /// </summary>
        public void PlaybackIntegration()
        {
            // Nothing is published when the message had no action state or it failed to parse.
            if (_actionState == null)
            {
                return;
            }

            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();

            // fire playback event
            if (_message.IsIntegrationEvent)
            {
                eventAggregator.Publish(new PlaybackIntegrationMessage(_actionState.ToXml()));
            }

            // fire playback event
            if (_message.IsActionEvent)
            {
                eventAggregator.Publish(new PlaybackActionMessage(_actionState.ToXml()));
            }
        }

        /// <summary>
        /// Manages executing this instance as a modal dialog.
        /// </summary>
        /// <returns>True, if the dialog was closed with an ok response, false.</returns>
        public bool? ShowDialog()
        {
            // Set the display name
            this.DisplayName = Resources.Title_MessageDetails;

            // Assign new window settings
            Dictionary<string, object> settings = new Dictionary<string, object>();
            // The window manager applies these entries by property name to the window it creates.
            // FindResource throws if DialogWindowStyle is not defined in the application
            // resources.
            settings.Add("ShowInTaskbar", false);
            settings.Add("Style", Application.Current.FindResource("DialogWindowStyle"));

            // Get the window manager
            IWindowManager windowManager = IoC.Get<IWindowManager>();

            // Show the dialog
            bool? result = windowManager.ShowDialog(this, null, settings);

            // Indicate if dialog was cancelled
            return result;
        }

        /// <summary>
        /// Show details for the given message.
        /// </summary>
        /// <param name="key">The message key.</param>
        /// <param name="message">The message detail.</param>
        public void ShowMessageDialog(string key, string message)
        {
            // Set busy cursor
            BusyCursor.Wait();

            ErrorMessagesViewModel messageDetailsViewModel = new ErrorMessagesViewModel();
            messageDetailsViewModel.LastErrorMessage = message;
            messageDetailsViewModel.DisplayName = key;
            messageDetailsViewModel.ShowDialog();         
        }

        /// <summary>
        /// Executes the row double click command.
        /// </summary>
        /// <param name="row">Row object.</param>
        public void ExecuteRowDoubleClickCommand(object row)
        {
            // row must be a VariableItem. Any other object makes the as-cast null, and reading Key
            // then throws NullReferenceException.
            ShowMessageDialog((row as VariableItem).Key, (row as VariableItem).Value);
        }

        /// <summary>
        /// Copy event triggered.
        /// </summary>
        public void Copy()
        {
            // Clipboard.SetText rejects null, so this needs message text that is not null. It must
            // run on the UI (STA) thread.
            System.Windows.Clipboard.SetText(this.Message);
        }

        #endregion Methods

        #region VariableItem

        /// <summary>
        /// One row of the variables grid. Key is the variable name or the error key, and Value is
        /// the variable value or the error text.
        /// </summary>
        public class VariableItem
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }

        #endregion VariableItem
    }
}
